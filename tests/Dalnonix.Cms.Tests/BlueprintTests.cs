/*
 * The blueprint routes over HTTP: list, get, create (section, experience and section-enabled
 * component types only, reserved and duplicate keys, composition validation), merge-patch (the
 * content type is fixed, preconditions) and delete.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class BlueprintTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_with_a_generated_key_and_the_content()
    {
        var type = await CreateType("_section");

        var response = await Post("blueprints", new { displayName = "Hero", contentType = type, content = new { properties = new { title = new { value = "Hi" } } } });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var blueprint = await Json(response);
        var key = blueprint.GetProperty("key").GetString()!;
        Assert.EndsWith($"/_cms/v1/Blueprints/{key}", response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal("Hi", blueprint.GetProperty("content").GetProperty("properties").GetProperty("title").GetProperty("value").GetString());
    }

    [Fact]
    public async Task Get_returns_the_blueprint_and_404_for_unknown_or_malformed_keys()
    {
        var key = await CreateBlueprint();

        var found = await Get($"blueprints/{key}");

        Assert.Equal(HttpStatusCode.OK, found.StatusCode);
        Assert.Equal("Hero", (await Json(found)).GetProperty("displayName").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"blueprints/{Guid.NewGuid():N}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Get("blueprints/not-a-guid")).StatusCode);
    }

    [Fact]
    public async Task List_contains_created_blueprints()
    {
        var key = await CreateBlueprint();

        var response = await Get("blueprints?pageSize=1000");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var keys = (await Json(response)).GetProperty("items").EnumerateArray().Select(b => b.GetProperty("key").GetString());
        Assert.Contains(key, keys);
    }

    [Theory]
    [InlineData("_experience", null)]
    [InlineData("_component", "sectionEnabled")]
    public async Task Create_accepts_experiences_and_section_enabled_components(string baseType, string? behavior)
    {
        var type = await CreateType(baseType, behavior);

        var response = await Post("blueprints", new { displayName = "Other", contentType = type });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
    }

    [Fact]
    public async Task Create_refuses_page_types_unknown_types_and_reserved_keys()
    {
        var page = await CreateType("_page");
        var section = await CreateType("_section");

        var pageType = await Post("blueprints", new { displayName = "X", contentType = page });
        var unknownType = await Post("blueprints", new { displayName = "X", contentType = "NoSuchType" });
        var reserved = await Post("blueprints", new { key = "02b151407e694ac7a7ef838cf1908458", displayName = "X", contentType = section });

        Assert.Equal(HttpStatusCode.BadRequest, pageType.StatusCode);
        Assert.Equal("contentType", (await Json(pageType)).GetProperty("errors")[0].GetProperty("field").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, unknownType.StatusCode);
        Assert.Equal("InvalidContentType", (await Json(unknownType)).GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, reserved.StatusCode);
        Assert.Contains("reserved", (await Json(reserved)).GetProperty("detail").GetString());
    }

    [Fact]
    public async Task Create_with_an_existing_key_is_a_conflict()
    {
        var key = await CreateBlueprint();
        var type = await CreateType("_section");

        var response = await Post("blueprints", new { key, displayName = "Again", contentType = type });

        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
    }

    [Fact]
    public async Task Create_reports_composition_errors_on_the_composition_path()
    {
        var type = await CreateType("_section");
        var composition = new { nodeType = "section", displaySettings = new { displayTemplate = "NoSuchTemplate" } };

        var response = await Post("blueprints", new { displayName = "X", contentType = type, content = new { composition } });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("composition.displaySettings.displayTemplate", (await Json(response)).GetProperty("errors")[0].GetProperty("field").GetString());
    }

    [Fact]
    public async Task Patch_changes_name_and_content_and_checks_preconditions()
    {
        var key = await CreateBlueprint();
        var lastModified = (await Json(await Get($"blueprints/{key}"))).GetProperty("lastModified").GetString();
        var patch = new { displayName = "Renamed", content = new { properties = new { title = new { value = "Changed" } } } };

        var stale = await Send($"blueprints/{key}", patch, "\"2000-01-01T00:00:00+00:00\"");
        var patched = await Send($"blueprints/{key}", patch, $"\"{lastModified}\"");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        var blueprint = await Json(patched);
        Assert.Equal("Renamed", blueprint.GetProperty("displayName").GetString());
        Assert.Equal("Changed", blueprint.GetProperty("content").GetProperty("properties").GetProperty("title").GetProperty("value").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Patch($"blueprints/{Guid.NewGuid():N}", patch)).StatusCode);
    }

    [Fact]
    public async Task Patch_may_not_change_the_content_type()
    {
        var key = await CreateBlueprint();
        var other = await CreateType("_section");

        var response = await Patch($"blueprints/{key}", new { contentType = other });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("contentType", (await Json(response)).GetProperty("errors")[0].GetProperty("field").GetString());
    }

    [Fact]
    public async Task Delete_returns_the_blueprint_and_removes_it()
    {
        var key = await CreateBlueprint();

        var response = await Delete($"blueprints/{key}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"blueprints/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"blueprints/{key}")).StatusCode);
    }

    private async Task<string> CreateBlueprint()
    {
        var type = await CreateType("_section");
        var response = await Post("blueprints", new { displayName = "Hero", contentType = type, content = new { properties = new { title = new { value = "Hi" } } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await Json(response)).GetProperty("key").GetString()!;
    }

    private async Task<string> CreateType(string baseType, string? behavior = null)
    {
        var key = "T" + Guid.NewGuid().ToString("N")[..12];
        var response = await Post("contenttypes", new { key, baseType, displayName = key, compositionBehaviors = behavior is null ? Array.Empty<string>() : [behavior], properties = new { title = new { type = "string" } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return key;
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
