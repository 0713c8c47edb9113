/*
 * Stand-in for the CMS framework: a language content can be written in, with its URL segment,
 * sort order, enabled flag and the access list of who may edit content in it. The language store
 * assigns ID and the Created/Saved stamps on save.
 */
using System.Globalization;
using System.Security.Principal;
using EPiServer.Security;

namespace EPiServer.DataAbstraction;

public class LanguageBranch
{
    public LanguageBranch(CultureInfo culture)
    {
        LanguageID = culture.Name;
        Name = culture.EnglishName;
    }

    public int ID { get; internal set; }

    /// <summary>The culture name, such as "en" or "sv-SE".</summary>
    public string LanguageID { get; }

    public string? Name { get; set; }

    public bool Enabled { get; set; } = true;

    public int SortIndex { get; set; }

    public string? URLSegment { get; set; }

    /// <summary>Who may edit content in the language; null lets anyone.</summary>
    public AccessControlList? ACL { get; set; }

    public DateTime Created { get; internal set; }

    public string? CreatedBy { get; internal set; }

    public DateTime Saved { get; internal set; }

    public string? SavedBy { get; internal set; }

    public LanguageBranch CreateWritableClone()
    {
        var clone = (LanguageBranch)MemberwiseClone();
        clone.ACL = (AccessControlList?)ACL?.CreateWritableClone();
        return clone;
    }

    public bool QueryEditAccessRights(IPrincipal? principal) =>
        ACL is null || ACL.QueryDistinctAccess(principal, AccessLevel.Edit);
}
