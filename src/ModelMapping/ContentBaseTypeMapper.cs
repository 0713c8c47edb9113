/*
 * Translates between the platform's content type bases and public base type values in both
 * directions, using two dictionaries filled once at construction and never changed afterwards. The
 * reverse dictionary is derived from the forward one, so both always hold the same pairs. The Map
 * methods fall back or throw on unknown input, while the Try methods return false instead.
 */
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Problems;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class ContentBaseTypeMapper
{
    private readonly Dictionary<ContentBaseType, ContentTypeBase> _publicBaseTypeMap;
    private readonly Dictionary<ContentTypeBase, ContentBaseType> _privateBaseTypeMap;

    // ReSharper disable once UnusedMember.Local
    protected ContentBaseTypeMapper()
    {
        // With empty maps every Try method returns false, and MapToInternal throws for any
        // non-empty value.
        _publicBaseTypeMap = [];
        _privateBaseTypeMap = [];
    }

    public ContentBaseTypeMapper(IEnumerable<IContentTypeBaseProvider> contentTypeBaseProviders)
    {
        ArgumentNullException.ThrowIfNull(contentTypeBaseProviders);

        // A provider base whose ToString is "Page" becomes the key "_page". Block is skipped here
        // because it is published as Component below. ToDictionary throws if two provider bases
        // yield keys that compare equal.
        _publicBaseTypeMap = contentTypeBaseProviders
            .SelectMany(b => b.ContentTypeBases)
            .Where(b => b != ContentTypeBase.Block)
            .ToDictionary(b => (ContentBaseType)("_" + b.ToString().ToLowerInvariant()), b => b, ContentBaseTypeComparer.OrdinalIgnoreCase);

        _publicBaseTypeMap.Add(ContentBaseType.Component, ContentTypeBase.Block);
        _privateBaseTypeMap = _publicBaseTypeMap.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
    }

    public virtual ContentBaseType MapToPublic(ContentTypeBase source)
    {
        // A name that lowercases to empty yields Undefined. A base found in the map returns its
        // public key, such as Component for Block. Any other base falls back to its lowercased
        // name without the underscore prefix.
        var value = source.ToString()?.ToLowerInvariant() ?? string.Empty;
        if (String.IsNullOrEmpty(value))
        {
            return ContentBaseType.Undefined;
        }

        if (_privateBaseTypeMap.TryGetValue(source, out var result))
        {
            return result;
        }

        return (ContentBaseType)value;
    }

    public virtual bool TryMapToPublic(ContentTypeBase source, out ContentBaseType result)
    {
        if (source == ContentTypeBase.Undefined)
        {
            result = ContentBaseType.Undefined;
            return false;
        }

        return _privateBaseTypeMap.TryGetValue(source, out result);
    }

    public virtual ContentTypeBase MapToInternal(ContentBaseType baseType)
    {
        // An empty value maps to Undefined, but a non-empty value absent from the map throws
        // rather than falling back.
        if (baseType.Length == 0)
        {
            return ContentTypeBase.Undefined;
        }

        if (_publicBaseTypeMap.TryGetValue(baseType, out var result))
        {
            return result;
        }

        throw new InvalidContentBaseTypeException($"The base type '{baseType}' is not supported.");
    }

    public virtual bool TryMapToInternal(ContentBaseType baseType, out ContentTypeBase result)
    {
        if (baseType.Length == 0)
        {
            result = ContentTypeBase.Undefined;
            return false;
        }

        return _publicBaseTypeMap.TryGetValue(baseType, out result);
    }


    private class ContentBaseTypeComparer : IEqualityComparer<ContentBaseType>
    {
        /// <summary>
        /// Equality and hashing defer entirely to ContentBaseType itself.
        /// </summary>
        public static readonly ContentBaseTypeComparer OrdinalIgnoreCase = new();

        public bool Equals(ContentBaseType x, ContentBaseType y) => x.Equals(y);

        public int GetHashCode(ContentBaseType obj) => obj.GetHashCode();
    }
}
