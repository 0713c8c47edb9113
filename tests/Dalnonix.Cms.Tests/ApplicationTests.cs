/*
 * The application routes over HTTP: list, get, create (entry point, default flag, hosts, preview
 * URL formats checked by the API and by the store, duplicate keys), merge-patch (fixed type and
 * source, application assets, preconditions) and delete.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class ApplicationTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_with_hosts_formats_and_default_flag()
    {
        var entryPoint = await CreateContent();
        var key = NewKey();

        var response = await Post("applications", new
        {
            key,
            displayName = "Site",
            entryPoint = $"cms://content/{entryPoint}",
            isDefault = true,
            hosts = new[] { new { authority = "example.com", type = "primary", locale = "en", preferredUrlScheme = "https" } },
            previewUrlFormats = new Dictionary<string, string> { ["any"] = "/preview/{id}", ["_page"] = "https://example.com/{id}" },
        });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.EndsWith($"/_cms/v1/Applications/{key}", response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        var app = await Json(response);
        Assert.True(app.GetProperty("isDefault").GetBoolean());
        Assert.Equal("primary", app.GetProperty("hosts")[0].GetProperty("type").GetString());
        Assert.Equal("/preview/{id}", app.GetProperty("previewUrlFormats").GetProperty("any").GetString());
        Assert.Equal($"cms://content/{entryPoint}", app.GetProperty("entryPoint").GetString());
    }

    [Fact]
    public async Task Get_returns_the_application_and_404_for_unknown_keys()
    {
        var key = await CreateApplication();

        var found = await Get($"applications/{key}");

        Assert.Equal(HttpStatusCode.OK, found.StatusCode);
        Assert.Equal(key, (await Json(found)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get("applications/nosuchapp")).StatusCode);
    }

    [Fact]
    public async Task List_contains_created_applications()
    {
        var key = await CreateApplication();

        var response = await Get("applications?pageSize=1000");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var keys = (await Json(response)).GetProperty("items").EnumerateArray().Select(a => a.GetProperty("key").GetString());
        Assert.Contains(key, keys);
    }

    [Theory]
    [InlineData("{\"key\":\"K\"}", "entrypoint")]
    [InlineData("{\"key\":\"K\",\"entryPoint\":\"cms://content/0000000000000000000000000000abcd\"}", "entrypoint")]
    [InlineData("{\"key\":\"K\",\"entryPoint\":\"E\",\"isDefault\":true,\"hosts\":[]}", "isDefault")]
    [InlineData("{\"key\":\"K\",\"entryPoint\":\"E\",\"previewUrlFormats\":{\"nosuchtype\":\"/p\"}}", "previewUrlFormats.nosuchtype")]
    [InlineData("{\"key\":\"K\",\"entryPoint\":\"E\",\"previewUrlFormats\":{\"_page\":\"\"}}", "previewUrlFormats._page")]
    [InlineData("{\"key\":\"K\",\"entryPoint\":\"E\",\"previewUrlFormats\":{\"_page\":\"relative\"}}", "previewUrlFormats._page")]
    public async Task Create_reports_invalid_entry_point_default_flag_and_preview_formats_on_their_field(string body, string field)
    {
        var entryPoint = await CreateContent();
        var key = NewKey();

        var response = await Post("applications", body.Replace("\"K\"", $"\"{key}\"").Replace("\"E\"", $"\"cms://content/{entryPoint}\""));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(field, (await Json(response)).GetProperty("errors")[0].GetProperty("field").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"applications/{key}")).StatusCode);
    }

    [Fact]
    public async Task Create_with_an_existing_key_is_a_conflict()
    {
        var key = await CreateApplication();
        var entryPoint = await CreateContent();

        var response = await Post("applications", new { key, entryPoint = $"cms://content/{entryPoint}" });

        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
    }

    [Fact]
    public async Task Patch_changes_name_and_assets_and_checks_preconditions()
    {
        var key = await CreateApplication();
        var lastModified = (await Json(await Get($"applications/{key}"))).GetProperty("lastModified").GetString();
        var patch = new { displayName = "Renamed", useApplicationSpecificAssets = true };

        var stale = await Send($"applications/{key}", patch, "\"2000-01-01T00:00:00+00:00\"");
        var patched = await Send($"applications/{key}", patch, $"\"{lastModified}\"");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        var app = await Json(patched);
        Assert.Equal("Renamed", app.GetProperty("displayName").GetString());
        Assert.StartsWith("cms://content/", app.GetProperty("assetsRoot").GetString());
        Assert.Equal(HttpStatusCode.OK, (await Patch($"applications/{key}", new { displayName = "Again" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Patch("applications/nosuchapp", patch)).StatusCode);
    }

    [Fact]
    public async Task Patch_may_not_change_type_or_source()
    {
        var key = await CreateApplication();

        var response = await Patch($"applications/{key}", new { type = "inProcessWebsite", source = "other" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var fields = (await Json(response)).GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("field").GetString());
        Assert.Equal(["type", "source"], fields);
    }

    [Fact]
    public async Task Delete_returns_the_application_and_removes_it()
    {
        var key = await CreateApplication();

        var response = await Delete($"applications/{key}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"applications/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"applications/{key}")).StatusCode);
    }

    private static string NewKey() => "app" + Guid.NewGuid().ToString("N")[..12];

    private async Task<string> CreateApplication()
    {
        var key = NewKey();
        var entryPoint = await CreateContent();
        var response = await Post("applications", new { key, entryPoint = $"cms://content/{entryPoint}", hosts = new[] { new { authority = $"{key}.example.com" } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return key;
    }

    private async Task<string> CreateContent()
    {
        var type = "T" + Guid.NewGuid().ToString("N")[..12];
        await Post("contenttypes", new { key = type, baseType = "_page", displayName = type, properties = new { } });
        var response = await Post("content", new { container = RootKey, contentType = type, initialVersion = new { locale = "en", displayName = "Start", properties = new { } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await Json(response)).GetProperty("key").GetString()!;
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
