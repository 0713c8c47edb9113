/*
 * Experimental changeset routes over HTTP: list (sources), get, create, patch (fixed source,
 * preconditions), delete, and the item routes: list (paged), add, get and remove.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Exercises the experimental changeset endpoints and their item routes, all under one route
/// prefix. CreateChangeset posts a changeset with a key from NewKey and asserts 201 before
/// returning that key. AddItem creates a page version with CreatePage and posts its content and
/// version keys into a changeset. Item builds the path that addresses a single item by changeset,
/// content and version. Fields turns a validation problem into its ordered list of field names. The
/// tests check trimming, source filtering, preconditions, paging, and the 409 when a version
/// already sits in another changeset.
/// </summary>
public class ChangesetTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    /// <summary>
    /// The trailing slash lets a key be appended directly. It also makes the list queries read as
    /// `experimental/changesets/?sources=...`.
    /// </summary>
    private const string Changesets = "experimental/changesets/";

    [Fact]
    public async Task Create_answers_201_with_a_generated_key_and_trimmed_name_and_refuses_a_taken_key()
    {
        // The name is posted with spaces on both sides, and the answer is expected to hold it
        // trimmed to "Spring".
        var response = await Post(Changesets, new { displayName = "  Spring  " });
        var changeset = await Json(response);

        Assert.Equal(Created, response.StatusCode);
        Assert.Equal("Spring", changeset.GetProperty("displayName").GetString());
        // Only the generated key is posted again, so the 409 comes from the key alone.
        Assert.Equal(Conflict, (await Post(Changesets, new { key = changeset.GetProperty("key").GetString() })).StatusCode);
    }

    [Fact]
    public async Task Get_returns_the_changeset_and_list_filters_by_source_with_DEFAULT_for_none()
    {
        var own = await CreateChangeset();
        // A fresh source key means filtering by it can find only the changeset created on the next
        // line.
        var source = NewKey("src");
        var external = await CreateChangeset(source);

        var found = await Json(await Get(Changesets + own));
        // The filter takes a comma-separated list. The second source, "other", is expected to add
        // nothing, so the result must be exactly the external changeset.
        var bySource = Keys(await Json(await Get($"{Changesets}?sources={source},other")));
        // DEFAULT selects changesets created without a source. That takes in `own` and leaves out
        // `external`; the large page size keeps `own` on the page next to other tests' changesets.
        var byDefault = Keys(await Json(await Get($"{Changesets}?sources=DEFAULT&pageSize=1000")));

        Assert.Equal(own, found.GetProperty("key").GetString());
        Assert.Equal([external], bySource);
        Assert.Contains(own, byDefault);
        Assert.DoesNotContain(external, byDefault);
    }

    [Fact]
    public async Task Patch_renames_keeps_the_source_and_checks_preconditions()
    {
        var key = await CreateChangeset();

        // An If-Match value that does not match the changeset, so the rename must answer 412.
        var stale = await Send(HttpMethod.Patch, $"{Changesets}{key}", new { displayName = "X" }, "If-Match", Stale);
        var patched = await Json(await Patch(Changesets + key, new { displayName = "Renamed" }));
        // The source cannot change. The answer is a problem whose only error field is source.
        var resourced = await Json(await Patch(Changesets + key, new { source = "other" }));

        Assert.Equal(PreconditionFailed, stale.StatusCode);
        Assert.Equal("Renamed", patched.GetProperty("displayName").GetString());
        Assert.Equal(["source"], Fields(resourced));
        Assert.Equal(NotFound, (await Patch(Changesets + "nosuchchangeset", new { displayName = "X" })).StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_changeset_and_removes_it()
    {
        var key = await CreateChangeset();
        // An item is added first so the delete is shown to succeed on a changeset that is not
        // empty.
        await AddItem(key);

        var response = await Delete(Changesets + key);

        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(NotFound, (await Get(Changesets + key)).StatusCode);
    }

    [Fact]
    public async Task CreateItem_answers_201_with_location_and_refuses_a_version_already_in_a_changeset()
    {
        var key = await CreateChangeset();
        var (content, version) = await CreatePage();

        var response = await Post($"{Changesets}{key}/items", new { content, version });
        // The same content version is posted into a second, new changeset. A version may belong to
        // only one changeset, so this answers 409.
        var again = await Post($"{Changesets}{await CreateChangeset()}/items", new { content, version });

        Assert.Equal(Created, response.StatusCode);
        // Location must end with the item route built by Item. The comparison ignores case.
        Assert.EndsWith(Item(key, content, version), response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        // No locale was posted, yet the new item reports "en".
        Assert.Equal("en", (await Json(response)).GetProperty("locale").GetString());
        Assert.Equal(Conflict, again.StatusCode);
    }

    [Fact]
    public async Task CreateItem_reports_unknown_changeset_content_version_and_locale()
    {
        var items = $"{Changesets}{await CreateChangeset()}/items";
        var (content, version) = await CreatePage();

        var noChangeset = await Post(Changesets + "nosuchchangeset/items", new { content, version });
        // An unknown content key reports two errors, content first and then version, and Equal
        // checks that order.
        var noContent = await Json(await Post(items, new { content = Guid.NewGuid().ToString("N"), version }));
        // The content exists but version 999999 does not, so only version is reported.
        var noVersion = await Json(await Post(items, new { content, version = "999999" }));
        // Asking for the locale "sv" on this version is refused on the locale field alone.
        var otherLocale = await Json(await Post(items, new { content, version, locale = "sv" }));

        Assert.Equal(NotFound, noChangeset.StatusCode);
        Assert.Equal(["content", "version"], Fields(noContent));
        Assert.Equal(["version"], Fields(noVersion));
        Assert.Equal(["locale"], Fields(otherLocale));
    }

    [Fact]
    public async Task ListItems_pages_the_items_and_404_for_an_unknown_changeset()
    {
        var key = await CreateChangeset();
        await AddItem(key);
        var (content, _) = await AddItem(key);

        // Two items were added. With pageSize 1, pageIndex 1 is the second page, so pageIndex
        // counts from zero. That page holds the item added second, whose content key is checked
        // below.
        var page = await Json(await Get($"{Changesets}{key}/items?pageSize=1&pageIndex=1"));

        // totalCount counts every item in the changeset, not just the one on this page.
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(content, page.GetProperty("items")[0].GetProperty("content").GetString());
        Assert.Equal(NotFound, (await Get(Changesets + "nosuchchangeset/items")).StatusCode);
    }

    [Fact]
    public async Task GetItem_returns_the_item()
    {
        var key = await CreateChangeset();
        var (content, version) = await AddItem(key);

        var found = await Get(Item(key, content, version));

        Assert.Equal(content, (await Json(found)).GetProperty("content").GetString());
    }

    [Fact]
    public async Task DeleteItem_returns_the_removed_item_and_then_404()
    {
        var key = await CreateChangeset();
        var (content, version) = await AddItem(key);

        var response = await Delete(Item(key, content, version));

        Assert.Equal(version, (await Json(response)).GetProperty("version").GetString());
        Assert.Equal(NotFound, (await Get(Item(key, content, version))).StatusCode);
    }

    /// <summary>
    /// For example, ("cs1", "c", "7") gives `experimental/changesets/cs1/items/c/versions/7`.
    /// </summary>
    private static string Item(string key, string content, string version) => $"{Changesets}{key}/items/{content}/versions/{version}";

    /// <summary>
    /// Keeps the order of the errors array, because callers compare the result with Assert.Equal
    /// against ordered arrays.
    /// </summary>
    private static IEnumerable<string?> Fields(JsonElement problem) =>
        problem.GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("field").GetString());

    private async Task<string> CreateChangeset(string? source = null)
    {
        // Each call takes a fresh key, so changesets from different tests never collide.
        var key = NewKey("cs");
        // When `source` is null the changeset has no source. The list test then expects it to
        // match the DEFAULT filter.
        Assert.Equal(Created, (await Post(Changesets, new { key, displayName = "Changes", source })).StatusCode);
        return key;
    }

    private async Task<(string Content, string Version)> AddItem(string key)
    {
        var (content, version) = await CreatePage();
        // The 201 is asserted here so that a setup failure shows up at this step rather than in a
        // later assertion.
        Assert.Equal(Created, (await Post($"{Changesets}{key}/items", new { content, version })).StatusCode);
        return (content, version);
    }
}
