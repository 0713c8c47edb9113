/*
 * Creates pages of a list: a page of items already cut, or an empty page. The page class is
 * written to JSON in the shape of the Page contract (items, pageIndex, pageSize, totalCount)
 * rather than as an array.
 */
using System.Collections;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Service.V1.Models;

internal static class PagedEnumerable
{
    /// <summary>
    /// Wraps the items of one page as they are; nothing is skipped or taken.
    /// </summary>
    public static IPagedEnumerable<T> Create<T>(IEnumerable<T> items, int pageIndex, int pageSize, int totalItems)
    {
        return new PagedEnumerable<T>(items.ToList(), pageIndex, pageSize, totalItems);
    }

    public static IPagedEnumerable<T> Empty<T>()
    {
        return new PagedEnumerable<T>([], 0, new ListOptions().PageSize, 0);
    }
}

[JsonConverter(typeof(PagedEnumerableJsonConverterFactory))]
internal sealed class PagedEnumerable<T>(IReadOnlyList<T> items, int pageIndex, int pageSize, int totalCount) : IPagedEnumerable<T>
{
    public IReadOnlyList<T> Items { get; } = items;

    public int PageIndex { get; } = pageIndex;

    public int PageSize { get; } = pageSize;

    public int TotalCount { get; } = totalCount;

    public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

internal sealed class PagedEnumerableJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(PagedEnumerable<>);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var converterType = typeof(Converter<>).MakeGenericType(typeToConvert.GetGenericArguments()[0]);
        return (JsonConverter)Activator.CreateInstance(converterType)!;
    }

    private sealed class Converter<T> : JsonConverter<PagedEnumerable<T>>
    {
        public override PagedEnumerable<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException("A page of results can only be written.");
        }

        public override void Write(Utf8JsonWriter writer, PagedEnumerable<T> value, JsonSerializerOptions options)
        {
            string Name(string name) => options.PropertyNamingPolicy?.ConvertName(name) ?? name;

            writer.WriteStartObject();
            writer.WritePropertyName(Name("Items"));
            JsonSerializer.Serialize(writer, value.Items, options);
            writer.WriteNumber(Name("PageIndex"), value.PageIndex);
            writer.WriteNumber(Name("PageSize"), value.PageSize);
            writer.WriteNumber(Name("TotalCount"), value.TotalCount);
            writer.WriteEndObject();
        }
    }
}
