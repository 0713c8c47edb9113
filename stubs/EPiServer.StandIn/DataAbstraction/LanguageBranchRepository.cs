/*
 * Stand-in for the CMS framework: keeps languages in memory, each a private copy; loads hand out
 * copies. A branch with ID 0 is added and must be of a new language; any branch's URL segment
 * must be unused by the others (ignoring case). A language is not deleted while content exists in
 * it. The store starts with English ("en"), enabled.
 */
using System.Globalization;
using EPiServer.Security;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.DataAbstraction;

public sealed class LanguageBranchRepository : ILanguageBranchRepository
{
    private readonly object _lock = new();
    private readonly Dictionary<int, LanguageBranch> _branches = [];
    private readonly IServiceProvider _services;
    private int _lastId;

    /// <summary>The version store is resolved on use, since it reads languages through this one.</summary>
    public LanguageBranchRepository(IServiceProvider services)
    {
        _services = services;
        var created = DateTime.UtcNow;
        var id = ++_lastId;
        _branches[id] = new LanguageBranch(CultureInfo.GetCultureInfo("en"))
        {
            ID = id,
            Name = "English",
            Enabled = true,
            SortIndex = 10,
            URLSegment = "en",
            Created = created,
            CreatedBy = string.Empty,
            Saved = created,
            SavedBy = string.Empty,
        };
    }

    public LanguageBranch? Load(CultureInfo language) => Load(language.Name);

    public LanguageBranch? Load(string languageId)
    {
        lock (_lock)
            return Find(languageId)?.CreateWritableClone();
    }

    public IList<LanguageBranch> ListAll()
    {
        lock (_lock)
            return _branches.Values.OrderBy(b => b.SortIndex).ThenBy(b => b.ID).Select(b => b.CreateWritableClone()).ToList();
    }

    public LanguageBranch LoadFirstEnabledBranch()
    {
        var all = ListAll();
        return all.FirstOrDefault(b => b.Enabled) ?? all.First();
    }

    public void Save(LanguageBranch languageBranch)
    {
        var user = _services.GetService<IPrincipalAccessor>()?.CurrentName() ?? string.Empty;
        lock (_lock)
        {
            var stored = _branches.GetValueOrDefault(languageBranch.ID);
            if (Find(languageBranch.LanguageID) is { } sameLanguage && sameLanguage.ID != stored?.ID)
                throw new ConflictingResourceException($"A language with the ID '{languageBranch.LanguageID}' already exists.", nameof(LanguageBranch.LanguageID));

            if (!string.IsNullOrEmpty(languageBranch.URLSegment)
                && _branches.Values.Any(b => b.ID != stored?.ID && string.Equals(b.URLSegment, languageBranch.URLSegment, StringComparison.OrdinalIgnoreCase)))
                throw new ConflictingResourceException($"The URL segment '{languageBranch.URLSegment}' is already used by another language.", nameof(LanguageBranch.URLSegment));

            var now = DateTime.UtcNow;
            if (stored is null)
            {
                languageBranch.ID = ++_lastId;
                languageBranch.Created = now;
                languageBranch.CreatedBy = user;
            }
            else
            {
                languageBranch.Created = stored.Created;
                languageBranch.CreatedBy = stored.CreatedBy;
            }
            languageBranch.Saved = now;
            languageBranch.SavedBy = user;
            _branches[languageBranch.ID] = languageBranch.CreateWritableClone();
        }
    }

    public void Delete(int id)
    {
        LanguageBranch? branch;
        lock (_lock)
            branch = _branches.GetValueOrDefault(id);
        if (branch is null)
            return;

        // The version store is asked outside the lock, since it reads languages itself.
        var versions = _services.GetService<IContentVersionRepository>();
        if (versions is not null)
        {
            var filter = new VersionFilter { Languages = [CultureInfo.GetCultureInfo(branch.LanguageID)] };
            versions.List(filter, 0, 1, out var count);
            if (count > 0)
                throw new LanguageBranchInUseException($"The language '{branch.LanguageID}' is used by content and cannot be deleted.");
        }

        lock (_lock)
            _branches.Remove(id);
    }

    private LanguageBranch? Find(string languageId) => string.IsNullOrEmpty(languageId)
        ? null
        : _branches.Values.FirstOrDefault(b => string.Equals(b.LanguageID, languageId, StringComparison.OrdinalIgnoreCase));
}
