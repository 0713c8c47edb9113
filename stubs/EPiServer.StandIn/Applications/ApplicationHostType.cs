/*
 * Stand-in for the CMS framework: what an application host name is used for.
 */
namespace EPiServer.Applications;

public enum ApplicationHostType
{
    Default = 0,
    Primary = 1,
    Preview = 2,
    RedirectPermanent = 3,
    RedirectTemporary = 4,
    Edit = 5,
    Media = 6,
}
