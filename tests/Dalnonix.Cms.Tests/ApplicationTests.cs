/*
 * Application routes over HTTP: list, get (a deleted type's preview format), create (entry point,
 * default flag, hosts, preview URL formats, taken keys), patch (fixed type and source, assets,
 * preconditions) and delete.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

public class ApplicationTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_with_hosts_formats_and_default_flag_and_conflicts_on_a_taken_key()
    {
        var entryPoint = $"cms://content/{(await CreatePage()).Key}";
        var key = NewKey("app");
        var hosts = new[] { new { authority = "example.com" } };
        // Formats are keyed by "any" or by a content type key such as "_page"; the value for
        // "_page" is an absolute URL.
        var previewUrlFormats = new Dictionary<string, string> { ["any"] = "/preview/{id}", ["_page"] = "https://example.com/{id}" };

        var response = await Post("applications", new { key, entryPoint, isDefault = true, hosts, previewUrlFormats });
        var again = await Post("applications", new { key, entryPoint });
        // With hosts explicitly null and no isDefault, the application is still created. The
        // refused cases below pair isDefault with empty or null hosts.
        var noHosts = await Post("applications", new { key = NewKey("app"), entryPoint, hosts = (object?)null });

        Assert.Equal(Created, response.StatusCode);
        Assert.Equal(Created, noHosts.StatusCode);
        var app = await Json(response);
        Assert.True(app.GetProperty("isDefault").GetBoolean());
        Assert.Equal("https://example.com/{id}", app.GetProperty("previewUrlFormats").GetProperty("_page").GetString());
        // The second post reuses the first key.
        Assert.Equal(Conflict, again.StatusCode);
    }

    [Theory]
    [InlineData("{'key':'K'}", "entrypoint")]
    [InlineData("{'key':'K','entryPoint':'E','isDefault':true,'hosts':[]}", "isDefault")]
    [InlineData("{'key':'K','entryPoint':'E','isDefault':true,'hosts':null}", "isDefault")]
    [InlineData("{'key':'K','entryPoint':'E','previewUrlFormats':{'nosuchtype':'/p'}}", "previewUrlFormats.nosuchtype")]
    [InlineData("{'key':'K','entryPoint':'E','previewUrlFormats':{'_page':'relative'}}", "previewUrlFormats._page")]
    public async Task Create_reports_invalid_entry_point_default_flag_and_preview_formats_on_their_field(string body, string field)
    {
        var key = NewKey("app");

        // 'K' and 'E', quotes included, are replaced before every single quote becomes a double
        // quote. For example, "{'key':'K'}" becomes {"key":"app…"} with no entry point, which is
        // reported on "entrypoint". A page is created in every case, even when the body has no
        // 'E'.
        var response = await Post("applications", body.Replace("'K'", $"'{key}'").Replace("'E'", $"'cms://content/{(await CreatePage()).Key}'").Replace('\'', '"'));

        Assert.Equal(field, await ErrorField(response));
        // A refused create leaves no application behind.
        Assert.Equal(NotFound, (await Get($"applications/{key}")).StatusCode);
    }

    [Fact]
    public async Task Get_and_list_return_the_application()
    {
        var key = await CreateApplication();

        var found = await Json(await Get($"applications/{key}"));
        // The page size is large so that applications made by the other tests in this class still
        // leave the new one on the first page.
        var page = await Json(await Get("applications?pageSize=1000"));

        Assert.Equal(key, found.GetProperty("key").GetString());
        Assert.Contains(key, Keys(page));
    }

    [Fact]
    public async Task Get_shows_a_preview_format_of_a_deleted_content_type_under_its_id()
    {
        var type = await CreateType("_page");
        var key = NewKey("app");
        var previewUrlFormats = new Dictionary<string, string> { [type] = "https://example.com/{id}" };
        Assert.Equal(Created, (await Post("applications", new { key, entryPoint = $"cms://content/{(await CreatePage()).Key}", previewUrlFormats })).StatusCode);
        // The content type can be deleted while an application still names it in its formats.
        Assert.Equal(OK, (await Delete($"contenttypes/{type}")).StatusCode);

        var response = await Get($"applications/{key}");

        Assert.Equal(OK, response.StatusCode);
        // After that, the format's name is no longer the type's key: it is 32 lowercase hex
        // digits, the id of the deleted type.
        Assert.Matches("^[0-9a-f]{32}$", (await Json(response)).GetProperty("previewUrlFormats").EnumerateObject().Single().Name);
    }

    [Fact]
    public async Task Patch_changes_name_and_assets_keeps_type_and_source_and_checks_preconditions()
    {
        var key = await CreateApplication();
        var patch = new { displayName = "Renamed", useApplicationSpecificAssets = true };

        // The Stale If-Match matches no last change, so this request answers 412 before any change
        // is made.
        var stale = await Send(HttpMethod.Patch, $"applications/{key}", patch, "If-Match", Stale);
        var patched = await Json(await Patch($"applications/{key}", patch));
        // A patch without If-Match is not held to any precondition, even after the earlier change.
        var again = await Patch($"applications/{key}", new { displayName = "Again" });
        // type and source are fixed after creation; both are reported, type first.
        var fixedFields = await Json(await Patch($"applications/{key}", new { type = "inProcessWebsite", source = "other" }));

        Assert.Equal(PreconditionFailed, stale.StatusCode);
        Assert.Equal("Renamed", patched.GetProperty("displayName").GetString());
        // Turning on application-specific assets gives the application an assetsRoot in the
        // content tree.
        Assert.StartsWith("cms://content/", patched.GetProperty("assetsRoot").GetString());
        Assert.Equal(OK, again.StatusCode);
        Assert.Equal(["type", "source"], fixedFields.GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("field").GetString()));
        Assert.Equal(NotFound, (await Patch("applications/nosuchapp", patch)).StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_application_and_removes_it()
    {
        var key = await CreateApplication();

        var response = await Delete($"applications/{key}");

        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(NotFound, (await Get($"applications/{key}")).StatusCode);
    }

    /// <summary>
    /// The smallest body that is accepted is a key and an entry point.
    /// </summary>
    private async Task<string> CreateApplication()
    {
        var key = NewKey("app");
        var response = await Post("applications", new { key, entryPoint = $"cms://content/{(await CreatePage()).Key}" });
        Assert.Equal(Created, response.StatusCode);
        return key;
    }
}
