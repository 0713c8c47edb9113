/*
 * Stand-in for the CMS framework: a content reference to a page.
 */
namespace EPiServer.Core;

public class PageReference : ContentReference
{
    public PageReference(int pageID, int workID, string? providerName) : base(pageID, workID, providerName)
    {
    }
}
