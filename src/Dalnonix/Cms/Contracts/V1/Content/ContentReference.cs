/*
 * A public reference to content: a content key, optionally with a locale, a version and the name
 * of the content source. Its text form, which is also its JSON form, is the absolute URI
 * cms://content/<key> with locale, version and source as query parameters. References are equal
 * when their parts are equal; an empty part equals a missing one and keys compare without regard
 * to case. The empty reference is written as JSON null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(ContentReferenceJsonConverter))]
public sealed class ContentReference : IEquatable<ContentReference>
{
    private const string Scheme = "cms";
    private const string Host = "content";
    private const string LocaleParameter = "locale";
    private const string VersionParameter = "version";
    private const string SourceParameter = "source";

    public ContentReference(string key)
    {
        Key = key ?? string.Empty;
    }

    public ContentReference(string key, string locale)
        : this(key)
    {
        Locale = locale;
    }

    public ContentReference(string key, string locale, string version, string source)
        : this(key, locale)
    {
        Version = version;
        Source = source;
    }

    public static ContentReference Empty { get; } = new(string.Empty);

    public string Key { get; }

    public string? Locale { get; init; }

    public string Version { get; init; } = string.Empty;

    public string Source { get; init; } = string.Empty;

    public static bool IsNullOrEmpty([NotNullWhen(false)] ContentReference? reference)
        => reference is null || reference.IsEmpty();

    public bool IsEmpty() => string.IsNullOrEmpty(Key);

    public bool HasLocale() => !string.IsNullOrEmpty(Locale);

    public bool HasVersion() => !string.IsNullOrEmpty(Version);

    /// <summary>
    /// Reads the URI form written by ToString. Query parameters other than locale, version and
    /// source (such as "extra") are ignored.
    /// </summary>
    public static bool TryParse(string? value, [NotNullWhen(true)] out ContentReference? reference)
    {
        reference = null;
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri)
            || !string.Equals(uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(uri.Host, Host, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var key = Uri.UnescapeDataString(uri.AbsolutePath.Trim('/'));
        if (key.Length == 0 || key.Contains('/'))
        {
            return false;
        }

        string? locale = null, version = null, source = null;
        foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            var name = Uri.UnescapeDataString(separator < 0 ? pair : pair[..separator]);
            var text = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair[(separator + 1)..].Replace('+', ' '));
            switch (name)
            {
                case LocaleParameter: locale = text; break;
                case VersionParameter: version = text; break;
                case SourceParameter: source = text; break;
            }
        }

        reference = new ContentReference(key, locale ?? string.Empty, version ?? string.Empty, source ?? string.Empty);
        return true;
    }

    /// <summary>
    /// The URI form, for example cms://content/0b1c…?locale=en&amp;version=12; the empty reference
    /// gives an empty string.
    /// </summary>
    public override string ToString()
    {
        if (IsEmpty())
        {
            return string.Empty;
        }

        var text = new StringBuilder($"{Scheme}://{Host}/{Uri.EscapeDataString(Key)}");
        var separator = '?';
        foreach (var (name, part) in new[] { (LocaleParameter, Locale), (VersionParameter, Version), (SourceParameter, Source) })
        {
            if (!string.IsNullOrEmpty(part))
            {
                text.Append(separator).Append(name).Append('=').Append(Uri.EscapeDataString(part));
                separator = '&';
            }
        }

        return text.ToString();
    }

    public bool Equals(ContentReference? other)
        => other is not null
            && string.Equals(Key, other.Key, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Locale ?? string.Empty, other.Locale ?? string.Empty, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Version ?? string.Empty, other.Version ?? string.Empty, StringComparison.Ordinal)
            && string.Equals(Source ?? string.Empty, other.Source ?? string.Empty, StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => Equals(obj as ContentReference);

    public override int GetHashCode() => HashCode.Combine(
        StringComparer.OrdinalIgnoreCase.GetHashCode(Key),
        StringComparer.OrdinalIgnoreCase.GetHashCode(Locale ?? string.Empty),
        Version ?? string.Empty,
        StringComparer.OrdinalIgnoreCase.GetHashCode(Source ?? string.Empty));

    private sealed class ContentReferenceJsonConverter : JsonConverter<ContentReference>
    {
        public override ContentReference? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.TokenType == JsonTokenType.String ? reader.GetString() : null;
            if (text == string.Empty)
            {
                return Empty;
            }

            if (!TryParse(text, out var reference))
            {
                // Source "cms" lets the mapper pass this message on to the client.
                throw new JsonException("Expected content URI with format 'cms://content/<key>'.") { Source = "cms" };
            }

            return reference;
        }

        public override void Write(Utf8JsonWriter writer, ContentReference value, JsonSerializerOptions options)
        {
            if (value.IsEmpty())
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStringValue(value.ToString());
            }
        }
    }
}
