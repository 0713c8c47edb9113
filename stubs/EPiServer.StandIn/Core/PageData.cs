/*
 * Stand-in for the CMS framework: a page, a routable, localizable and versioned content item.
 */
using EPiServer.ContentBindings;
using EPiServer.Core.Internal;
using EPiServer.Security;
using EPiServer.Web.Routing;

namespace EPiServer.Core;

public class PageData : ContentData, IContent, ILocalizable, IVersionable, IChangeTrackable, IModifiedTrackable, IRoutable, IContentBindable, IBlueprintSettings, ISecurable
{
    private string? _externalUrl;

    /// <summary>The page's simple address, e.g. "~/sample-page".</summary>
    public string? ExternalURL
    {
        get => _externalUrl;
        set
        {
            if (_externalUrl != value)
            {
                _externalUrl = value;
                MarkModified();
            }
        }
    }
}
