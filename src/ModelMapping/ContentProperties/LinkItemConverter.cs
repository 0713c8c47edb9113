/*
 * Converts a single CMS link item to the public link shape and back. Both directions translate the
 * URL through ContentLinkMapper and keep the original text when no mapping applies; they also copy
 * title, text, target and extra attributes. On the way out, empty fields are left unset, and
 * attributes that repeat href, title or target are dropped.
 */
using EPiServer.SpecializedProperties;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;
internal class LinkItemConverter : PropertyConverter<PropertyLinkItem, LinkItem, Contracts.V1.Content.Link>
{
    // HashSet Case-Insensitive (For robust comparison)
    private static readonly HashSet<string> StandardAttributes =
        new(["href", "title", "target"], StringComparer.OrdinalIgnoreCase);

    private ContentLinkMapper _contentLinkMapper;

    public LinkItemConverter(ContentLinkMapper contentLinkMapper)
    {
        this._contentLinkMapper = contentLinkMapper;
    }
    public override LinkItem ToInternal(Contracts.V1.Content.Link link, PropertyMappingContext context)
    {
        var internalLink = new LinkItem();

        if (link.Url is not null)
        {
            try
            {
                var rawUrl = link.Url.ToString();
                // A URL that the mapper does not recognise is stored as its raw text.
                internalLink.Href = ContentLinkMapper.TryMapToInternal(rawUrl, out var mappedHref) ? mappedHref : rawUrl;
            }
            catch (UriFormatException fex)
            {
                // The error key ends in .Url, so the message points at the link's URL field.
                throw new Service.V1.Problems.InvalidModelException(fex.Message, context.Key + ".Url");
            }
        }

        // Null fields leave the LinkItem defaults in place, so only supplied values are written.
        if (link.Title is not null)
        {
            internalLink.Title = link.Title;
        }

        if (link.Text is not null)
        {
            internalLink.Text = link.Text;
        }

        if (link.Target is not null)
        {
            internalLink.Target = link.Target;
        }

        foreach (var (key, value) in link.Attributes)
        {
            // The indexer replaces any existing entry with the same key, where Add would throw.
            internalLink.Attributes[key] = value;
        }

        return internalLink;
    }

    public override Contracts.V1.Content.Link ToPublic(LinkItem linkItem, PropertyMappingContext mappingContext)
    {
        // When no external form exists, the stored Href is published as is.
        if (!_contentLinkMapper.TryMapToExternal(linkItem.Href, out var externalHref))
        {
            externalHref = linkItem.Href;
        }

        var link = new Contracts.V1.Content.Link();

        if (!string.IsNullOrEmpty(externalHref))
        {
            // RelativeOrAbsolute accepts both site-relative paths such as /about and absolute
            // URLs.
            link.Url = new Uri(externalHref, UriKind.RelativeOrAbsolute);
        }

        // Empty strings count as missing values, so they never appear on the public link.
        if (!string.IsNullOrEmpty(linkItem.Title))
        {
            link.Title = linkItem.Title;
        }

        if (!string.IsNullOrEmpty(linkItem.Text))
        {
            link.Text = linkItem.Text;
        }

        if (!string.IsNullOrEmpty(linkItem.Target))
        {
            link.Target = linkItem.Target;
        }

        // Any attributes duplicating explicit properties (href, title, target) are skipped to avoid redundant noise.
        foreach (var (key, value) in linkItem.Attributes.Where(x => !StandardAttributes.Contains(x.Key)))
        {
            link.Attributes[key] = value;
        }

        return link;
    }
}
