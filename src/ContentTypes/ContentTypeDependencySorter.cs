/*
 * Orders a list of content type definitions so that each type comes after the types it refers to,
 * and reports references that can't be satisfied. Each type's references are gathered from its
 * may-contain list, its contracts and its properties, minus keys that already exist. The list is
 * then swept again and again, and each sweep moves out every type whose references have all been
 * placed. If a full sweep places nothing, errors for missing and circular references go to the
 * operation context and the caller's list keeps its original order. Otherwise the list is
 * rewritten in place in sorted order.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Problems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypes
{
    internal sealed class ContentTypeDependencySorter
    {
        /// <summary>
        /// All key comparisons here ignore case. References to keys in existingTypes are dropped up
        /// front, so only references to other entries in contentTypes can hold a type back. An
        /// empty list skips the loop and stays empty.
        /// </summary>
        public static void SortAndVerify(List<ContentType> contentTypes, IEnumerable<ContentType> existingTypes, OperationContext context)
        {
            var allTypes = contentTypes.Select(x => x.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var existing = existingTypes.Select(x => x.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var unresolved = contentTypes.Select(c => new ContentTypeDependency(c, ResolveDependencies(c).Where(d => !existing.Contains(d)))).ToList();

            var sortedList = new List<ContentTypeDependency>();
            var solved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var count = unresolved.Count;
            var index = 0;
            while (unresolved.Count > 0)
            {
                var dependency = unresolved[index];

                // Example: input [A, B] where A refers to B. The first sweep skips A, then places
                // and removes B. It ends with one type left against a starting count of two, so
                // another sweep runs and places A, giving [B, A].
                if (solved.IsSupersetOf(dependency.Dependencies))
                {
                    sortedList.Add(dependency);
                    solved.Add(dependency.Key);
                    // Decrementing index makes the ++index below land on the element that slid
                    // into the removed slot, so no entry is skipped.
                    unresolved.RemoveAt(index--);
                }

                if (++index < unresolved.Count)
                    continue; // Not the end of the loop yet

                if (count == unresolved.Count) // Didn't find a dependency to solve in the last round. Abort because the rest of the list is either broken or has a circular dependency.
                {
                    ReportErrors(ResolveMissingTypes(allTypes, unresolved), ResolveCircularTypes(unresolved), context);
                    return;
                }

                // Outer loop
                index = 0;
                // count holds the size at the start of each sweep, so the check above can tell
                // whether that sweep placed anything.
                count = unresolved.Count;
            }

            contentTypes.Clear();
            contentTypes.AddRange(sortedList.Select(d => d.ContentType));
        }

        private static IEnumerable<string> ResolveDependencies(ContentType contentType)
        {
            // Only the may-contain list skips "*", base types and the type's own key. Contracts
            // and property content types below are returned without that filter, and duplicate
            // keys are not removed.
            foreach (var key in contentType.MayContainTypes.Where(x => x != "*" && !IsContentBaseType(x) && !IsCurrentContentType(x, contentType.Key)))
            {
                yield return key;
            }

            foreach (var contract in contentType.Contracts)
            {
                yield return contract;
            }

            foreach (var property in contentType.Properties.Values)
            {
                // A null property is left for the facade's own null check to report.
                if (property is null) continue;

                if (!string.IsNullOrEmpty(property.ContentType))
                {
                    yield return property.ContentType;
                }

                if (property.Items is not null && !string.IsNullOrEmpty(property.Items.ContentType))
                {
                    yield return property.Items.ContentType;
                }

                foreach (var dependency in ResolvePropertyDependencies(property.AllowedTypes, property.RestrictedTypes, contentType.Key))
                {
                    yield return dependency;
                }
            }
        }

        private static IEnumerable<ContentTypeDependency> ResolveMissingTypes(HashSet<string> allTypes, IEnumerable<ContentTypeDependency> unresolvedTypes)
        {
            foreach (var type in unresolvedTypes)
            {
                // A reference counts as missing only when its key is absent from the input list;
                // references to existing types were already removed before sorting.
                var brokenDependencies = type.Dependencies.Where(x => !allTypes.Contains(x)).OrderBy(x => x).ToList();
                if (brokenDependencies.Count > 0)
                    yield return new ContentTypeDependency(type.ContentType, brokenDependencies);
            }
        }

        private static IEnumerable<ContentTypeDependency> ResolveCircularTypes(IEnumerable<ContentTypeDependency> unresolvedTypes)
        {
            var unresolvedNames = unresolvedTypes.Select(x => x.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var type in unresolvedTypes)
            {
                // Any reference to another still-unplaced type is reported here, so a type held
                // back only by a type with a missing reference also shows up in this list.
                var brokenDependencies = type.Dependencies.Where(x => unresolvedNames.Contains(x)).OrderBy(x => x).ToList();
                if (brokenDependencies.Count > 0)
                    yield return new ContentTypeDependency(type.ContentType, brokenDependencies);
            }
        }

        private static void ReportErrors(IEnumerable<ContentTypeDependency> missingDependencies, IEnumerable<ContentTypeDependency> circularDependencies, OperationContext context)
        {
            foreach (var type in missingDependencies)
            {
                context.AddError($"Content type '{type.Key}' has a dependency on '{string.Join(',', type.Dependencies)}' that could not be resolved.", null, type.Key);
            }

            foreach (var type in circularDependencies)
            {
                context.AddError($"Content type '{type.Key}' has a circular dependency through '{string.Join(',', type.Dependencies)}'.", null, type.Key);
            }
        }

        /// <summary>
        /// Allowed and restricted types both count as dependencies; base types and the type's own
        /// key are left out of both.
        /// </summary>
        internal static IEnumerable<string> ResolvePropertyDependencies(IEnumerable<string> allowed, IEnumerable<string> restricted, string currentKey)
            => allowed.Concat(restricted).Where(x => !IsContentBaseType(x) && !IsCurrentContentType(x, currentKey));

        internal static bool IsContentBaseType(string t) => ContentBaseType.IsDefined(t);

        internal static bool IsCurrentContentType(string t, string currentKey) => StringComparer.OrdinalIgnoreCase.Equals(t, currentKey);

        record ContentTypeDependency(ContentType ContentType, IEnumerable<string> Dependencies)
        {
            public string Key => ContentType.Key;
            /// <summary>
            /// The materialized list keeps duplicate keys, which IsSupersetOf treats as a single
            /// set member.
            /// </summary>
            public IEnumerable<string> Dependencies { get; } = Dependencies.ToList(); // Use local list instead of transitive enumeration
        }
    }
}
