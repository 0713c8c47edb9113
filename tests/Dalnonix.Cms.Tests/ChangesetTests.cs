/*
 * The experimental changeset routes over HTTP: list (source filter), get, create (generated and
 * duplicate keys), merge-patch (fixed source, preconditions) and delete, and the item routes: list,
 * add (unknown changeset, content, version or locale; a version already in a changeset), get and
 * remove.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class ChangesetTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_with_a_generated_key_and_a_trimmed_name()
    {
        var response = await Post("experimental/changesets", new { displayName = "  Spring  " });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var changeset = await Json(response);
        var key = changeset.GetProperty("key").GetString()!;
        Assert.EndsWith($"/_cms/v1/experimental/Changesets/{key}", response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal("Spring", changeset.GetProperty("displayName").GetString());
    }

    [Fact]
    public async Task Create_with_an_existing_key_is_a_conflict()
    {
        var key = await CreateChangeset();

        var response = await Post("experimental/changesets", new { key, displayName = "Again" });

        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
    }

    [Fact]
    public async Task Get_returns_the_changeset_and_404_for_unknown_keys()
    {
        var key = await CreateChangeset();

        var found = await Get($"experimental/changesets/{key}");

        Assert.Equal(HttpStatusCode.OK, found.StatusCode);
        Assert.Equal(key, (await Json(found)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get("experimental/changesets/nosuchchangeset")).StatusCode);
    }

    [Fact]
    public async Task List_filters_by_source_with_DEFAULT_for_the_empty_source()
    {
        var own = await CreateChangeset();
        var source = "src" + Guid.NewGuid().ToString("N")[..8];
        var external = await CreateChangeset(source);

        var all = Keys(await Json(await Get("experimental/changesets?pageSize=1000")));
        var bySource = Keys(await Json(await Get($"experimental/changesets?sources={source},other")));
        var byDefault = Keys(await Json(await Get("experimental/changesets?sources=DEFAULT&pageSize=1000")));

        Assert.Contains(own, all);
        Assert.Contains(external, all);
        Assert.Equal([external], bySource);
        Assert.Contains(own, byDefault);
        Assert.DoesNotContain(external, byDefault);
    }

    [Fact]
    public async Task Patch_renames_and_checks_preconditions()
    {
        var key = await CreateChangeset();
        var lastModified = (await Json(await Get($"experimental/changesets/{key}"))).GetProperty("lastModified").GetString();

        var stale = await Send($"experimental/changesets/{key}", new { displayName = "Renamed" }, "\"2000-01-01T00:00:00+00:00\"");
        var patched = await Send($"experimental/changesets/{key}", new { displayName = "Renamed" }, $"\"{lastModified}\"");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        Assert.Equal("Renamed", (await Json(patched)).GetProperty("displayName").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Patch("experimental/changesets/nosuchchangeset", new { displayName = "X" })).StatusCode);
    }

    [Fact]
    public async Task Patch_may_not_change_the_source()
    {
        var key = await CreateChangeset();

        var response = await Patch($"experimental/changesets/{key}", new { source = "other" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("source", (await Json(response)).GetProperty("errors")[0].GetProperty("field").GetString());
    }

    [Fact]
    public async Task Delete_returns_the_changeset_and_removes_it_with_its_items()
    {
        var key = await CreateChangeset();
        var (content, version) = await CreateContent();
        await Post($"experimental/changesets/{key}/items", new { content, version });

        var response = await Delete($"experimental/changesets/{key}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"experimental/changesets/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"experimental/changesets/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.Created, (await Post($"experimental/changesets/{await CreateChangeset()}/items", new { content, version })).StatusCode);
    }

    [Fact]
    public async Task CreateItem_answers_201_with_location_and_the_version_locale()
    {
        var key = await CreateChangeset();
        var (content, version) = await CreateContent();

        var response = await Post($"experimental/changesets/{key}/items", new { content, version, category = "news" });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.EndsWith($"/changesets/{key}/items/{content}/versions/{version}", response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        var item = await Json(response);
        Assert.Equal("en", item.GetProperty("locale").GetString());
        Assert.Equal("news", item.GetProperty("category").GetString());
    }

    [Fact]
    public async Task CreateItem_reports_unknown_changeset_content_version_and_locale()
    {
        var key = await CreateChangeset();
        var (content, version) = await CreateContent();
        var missing = Guid.NewGuid().ToString("N");

        var noChangeset = await Post("experimental/changesets/nosuchchangeset/items", new { content, version });
        var noContent = await Post($"experimental/changesets/{key}/items", new { content = missing, version });
        var noVersion = await Post($"experimental/changesets/{key}/items", new { content, version = "999999" });
        var otherLocale = await Post($"experimental/changesets/{key}/items", new { content, version, locale = "sv" });

        Assert.Equal(HttpStatusCode.NotFound, noChangeset.StatusCode);
        Assert.Equal(["content", "version"], Fields(await Json(noContent)));
        Assert.Equal(["version"], Fields(await Json(noVersion)));
        Assert.Equal(["locale"], Fields(await Json(otherLocale)));
    }

    [Fact]
    public async Task CreateItem_for_a_version_already_in_a_changeset_is_a_conflict()
    {
        var (content, version) = await CreateContent();
        await Post($"experimental/changesets/{await CreateChangeset()}/items", new { content, version });

        var response = await Post($"experimental/changesets/{await CreateChangeset()}/items", new { content, version });

        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
    }

    [Fact]
    public async Task ListItems_pages_the_items_and_404_for_an_unknown_changeset()
    {
        var key = await CreateChangeset();
        var first = await CreateContent();
        var second = await CreateContent();
        await Post($"experimental/changesets/{key}/items", new { content = first.Key, version = first.Version });
        await Post($"experimental/changesets/{key}/items", new { content = second.Key, version = second.Version });

        var page = await Json(await Get($"experimental/changesets/{key}/items?pageSize=1&pageIndex=1"));

        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(second.Key, page.GetProperty("items")[0].GetProperty("content").GetString());
        Assert.Equal(second.Version, page.GetProperty("items")[0].GetProperty("version").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get("experimental/changesets/nosuchchangeset/items")).StatusCode);
    }

    [Fact]
    public async Task GetItem_finds_the_item_only_under_its_own_changeset()
    {
        var key = await CreateChangeset();
        var other = await CreateChangeset();
        var (content, version) = await CreateContent();
        await Post($"experimental/changesets/{key}/items", new { content, version });

        var found = await Get($"experimental/changesets/{key}/items/{content}/versions/{version}");

        Assert.Equal(HttpStatusCode.OK, found.StatusCode);
        Assert.Equal(content, (await Json(found)).GetProperty("content").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"experimental/changesets/{other}/items/{content}/versions/{version}")).StatusCode);
    }

    [Fact]
    public async Task DeleteItem_returns_the_removed_item_and_then_404()
    {
        var key = await CreateChangeset();
        var (content, version) = await CreateContent();
        await Post($"experimental/changesets/{key}/items", new { content, version });

        var response = await Delete($"experimental/changesets/{key}/items/{content}/versions/{version}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(version, (await Json(response)).GetProperty("version").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"experimental/changesets/{key}/items/{content}/versions/{version}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"experimental/changesets/{key}/items/{content}/versions/{version}")).StatusCode);
    }

    private static IEnumerable<string?> Keys(JsonElement page) =>
        page.GetProperty("items").EnumerateArray().Select(c => c.GetProperty("key").GetString());

    private static IEnumerable<string?> Fields(JsonElement problem) =>
        problem.GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("field").GetString());

    private async Task<string> CreateChangeset(string? source = null)
    {
        var key = "cs" + Guid.NewGuid().ToString("N")[..12];
        var response = await Post("experimental/changesets", new { key, displayName = "Changes", source });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return key;
    }

    private async Task<(string Key, string Version)> CreateContent()
    {
        var type = "T" + Guid.NewGuid().ToString("N")[..12];
        await Post("contenttypes", new { key = type, baseType = "_page", displayName = type, properties = new { } });
        var response = await Post("content", new { container = RootKey, contentType = type, initialVersion = new { locale = "en", displayName = "Item", properties = new { } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var content = await Json(response);
        return (content.GetProperty("key").GetString()!, content.GetProperty("initialVersion").GetProperty("version").GetString()!);
    }

    private Task<HttpResponseMessage> Send(string path, object body, string ifMatch)
    {
        var request = new HttpRequestMessage(HttpMethod.Patch, "/_cms/v1/" + path)
        {
            Content = new StringContent(JsonSerializer.Serialize(body, JsonSerializerOptions.Web), Encoding.UTF8, "application/merge-patch+json"),
        };
        request.Headers.IfMatch.Add(EntityTagHeaderValue.Parse(ifMatch));
        return Client.SendAsync(request);
    }
}
