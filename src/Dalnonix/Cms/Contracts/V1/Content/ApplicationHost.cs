/*
 * A host name of an application, with its role, locale and preferred URL scheme.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ApplicationHost
{
    public string Authority { get; set; }

    public ApplicationHostType Type { get; set; }

    /// <summary>
    /// A culture name, or empty for none.
    /// </summary>
    public string Locale { get; set; }

    public UrlScheme PreferredUrlScheme { get; set; }
}
