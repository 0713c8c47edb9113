/*
 * Stand-in for the CMS framework: stores the languages content can be written in.
 */
using System.Globalization;

namespace EPiServer.DataAbstraction;

public interface ILanguageBranchRepository
{
    LanguageBranch? Load(CultureInfo language);

    /// <summary>The branch with the language ID, ignoring case; null for unknown or invalid IDs.</summary>
    LanguageBranch? Load(string languageId);

    IList<LanguageBranch> ListAll();

    /// <summary>The enabled branch first in sort order.</summary>
    LanguageBranch LoadFirstEnabledBranch();

    void Save(LanguageBranch languageBranch);

    void Delete(int id);
}
