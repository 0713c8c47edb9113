/*
 * Decides whether a public API value equals the matching internal model value by dispatching on
 * the runtime type of the public value. Lists and components go to helpers that call IsEqual again
 * on each element or property value, so nested values are compared to any depth. Unsupported types
 * throw.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using System;
using System.Collections;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class PropertyComparer
{
    /// <summary>
    /// Both null counts as equal and one null as unequal. A type mismatch such as int 1 against
    /// long 1 returns false, because each arm uses object equality or an as-cast that yields null.
    /// </summary>
    public static bool IsEqual(object publicValue, object internalValue)
    {
        if (publicValue is null || internalValue is null)
        {
            return publicValue is null && internalValue is null;
        }

        bool result = publicValue switch
        {
            string publicString => publicString.Equals(internalValue as string, StringComparison.Ordinal),
            int publicInt => publicInt.Equals(internalValue),
            double publicDouble => publicDouble.Equals(internalValue),
            DateTimeOffset publicTimeStamp => publicTimeStamp.Equals(internalValue),
            bool publicBool => publicBool.Equals(internalValue),
            Uri publicUri => publicUri.Equals(internalValue),
            ContentReference publicContentLocation => ContentReferenceComparer.Default.Equals(publicContentLocation, internalValue as ContentReference),
            ContentData publicComponent => IsComponentEqual(publicComponent, internalValue as ContentData),
            IList publicArray => IsListEqual(publicArray, internalValue as IList),
            RichText publicHtmlString => publicHtmlString.Equals(internalValue as RichText),
            _ => throw new NotSupportedException($"Property of type '{publicValue.GetType()}' is not supported as content property."),
        };

        return result;
    }

    /// <summary>
    /// Order matters, so [1, 2] and [2, 1] differ. A null internal list or a different count fails
    /// before any element is compared.
    /// </summary>
    private static bool IsListEqual(IList publicList, IList? internalList)
    {
        if (internalList is null || publicList.Count != internalList.Count)
        {
            return false;
        }

        for (int i = 0; i < publicList.Count; i++)
        {
            if (!IsEqual(publicList[i], internalList[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only the public keys are checked, so extra internal properties are ignored and an empty
    /// public component equals any non-null internal one.
    /// </summary>
    private static bool IsComponentEqual(ContentData publicComponent, ContentData? internalComponent)
    {
        if (internalComponent is null)
        {
            return false;
        }

        foreach (var (key, publicProperty) in publicComponent.Properties)
        {
            if (!internalComponent.Properties.TryGetValue(key, out var internalProperty))
            {
                return false;
            }

            if (!IsEqual(publicProperty.Value, internalProperty.Value))
            {
                return false;
            }
        }

        return true;
    }
}
