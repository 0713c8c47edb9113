/*
 * Resolves CMS content types by id or key and turns API base-type names into CMS content type base
 * values and their implementing runtime types. The string lookup uses
 * TryGetEpiContentTypeBaseType, which converts the name through ConvertToEpiContentTypeBase and
 * then resolves it with GetEpiContentTypeBaseType. When filtering is on, a key that names a base
 * type is refused instead of being loaded as a content type.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using System;
using EpiContentTypeBase = EPiServer.DataAbstraction.ContentTypeBase;

namespace Dalnonix.Cms.Service.V1.Content
{
    /// <summary>
    /// The standard API input ContentBaseType only has a subset of the ContentTypeBase values in EpiServer.
    /// </summary>
    internal class EPiContentTypeLoader(EPiServer.DataAbstraction.IContentTypeRepository contentTypeRepository,
        EPiServer.DataAbstraction.RuntimeModel.IContentTypeBaseResolver epiContentTypeBaseResolver,
        Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentBaseTypeMapper contentBaseTypeMapper)
    {
        /// <summary>
        /// All three dependencies are null-checked here, at construction, so the methods below use
        /// them without further checks.
        /// </summary>
        private readonly EPiServer.DataAbstraction.IContentTypeRepository _contentTypeRepository = contentTypeRepository ?? throw new ArgumentNullException(nameof(contentTypeRepository));
        private readonly EPiServer.DataAbstraction.RuntimeModel.IContentTypeBaseResolver _epiContentTypeBaseResolver = epiContentTypeBaseResolver ?? throw new ArgumentNullException(nameof(epiContentTypeBaseResolver));
        private readonly Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentBaseTypeMapper _contentBaseTypeMapper = contentBaseTypeMapper ?? throw new ArgumentNullException(nameof(contentBaseTypeMapper));

        public EPiServer.DataAbstraction.ContentType GetContentType(Guid contentTypeId)
        {
            return _contentTypeRepository.Load(contentTypeId);
        }

        /// <summary>
        /// A null or empty key returns null without calling the repository. With filterBaseTypes
        /// left true, a key that resolves to a base type also returns null; pass false to load a
        /// content type by that key anyway.
        /// </summary>
        public EPiServer.DataAbstraction.ContentType? GetContentType(string key, bool filterBaseTypes = true)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            if (filterBaseTypes && TryGetEpiContentTypeBaseType(key, out Type? _))
            {
                return null;
            }

            return _contentTypeRepository.Load(key);
        }

        /// <summary>
        /// Converts the input <paramref name="baseTypeCandidate"/> to an EPiServer content type base enum and then returns <see cref="Type"/> of its associated content type implementation.
        /// </summary>
        /// <param name="baseTypeCandidate">The base type.</param>
        /// <param name="type">The corresponding implementation, if one could be found.</param>
        /// <returns>True if a mapping was found, otherwise false.</returns>
        public bool TryGetEpiContentTypeBaseType(string baseTypeCandidate, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Type? type)
        {
            var epiBaseType = ConvertToEpiContentTypeBase(baseTypeCandidate);
            if (epiBaseType is null)
            {
                type = null;
                return false;
            }

            // The out parameter is assigned inside the comparison, so the method returns true only
            // when the resolver gives a non-null type.
            return (type = GetEpiContentTypeBaseType(epiBaseType.Value)) != default;
        }

        /// <summary>
        /// Converts the input <paramref name="baseTypeCandidate"/> to an corresponding EPiServer content type base enum.
        /// </summary>
        /// <param name="baseTypeCandidate">The base type.</param>
        public EpiContentTypeBase? ConvertToEpiContentTypeBase(string baseTypeCandidate)
        {
            // The candidate must not be null, because its Length is read first. "Block" is
            // rejected in any casing, so it never maps even if the mapper knows it.
            if (baseTypeCandidate.Length == 0
                || baseTypeCandidate.Equals(EpiContentTypeBase.Block.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return default;
            }

            // A failed mapping also yields null, so callers cannot tell an unknown name from a
            // rejected one.
            if (!_contentBaseTypeMapper.TryMapToInternal(baseTypeCandidate, out EpiContentTypeBase internalType))
            {
                return default;
            }
            
            return internalType;
        }

        /// <summary>
        /// The value goes straight to the resolver with no conversion or filtering.
        /// </summary>
        public Type GetEpiContentTypeBaseType(EPiServer.DataAbstraction.ContentTypeBase baseTypeCandidate)
        {
            return _epiContentTypeBaseResolver.Resolve(baseTypeCandidate);
        }
    }
}
