/*
 * Blueprint routes over HTTP: list, get, create (allowed base types, unknown types, reserved and
 * taken keys), patch (fixed content type, preconditions) and delete.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

public class BlueprintTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_and_refuses_taken_reserved_or_unknown()
    {
        var type = await CreateType("_section");

        var response = await Post("blueprints", new { displayName = "Hero", contentType = type, content = new { properties = new { title = new { value = "Hi" } } } });
        var key = (await Json(response)).GetProperty("key").GetString();
        var taken = await Post("blueprints", new { key, contentType = type });
        var reserved = await Post("blueprints", new { key = "02b151407e694ac7a7ef838cf1908458", contentType = type });
        var unknown = await Post("blueprints", new { contentType = "NoSuchType" });

        Assert.Equal(Created, response.StatusCode);
        Assert.Equal(Conflict, taken.StatusCode);
        Assert.Contains("reserved", (await Json(reserved)).GetProperty("detail").GetString());
        Assert.Equal("InvalidContentType", (await Json(unknown)).GetProperty("code").GetString());
    }

    [Theory]
    [InlineData("_experience", null, Created)]
    [InlineData("_component", "sectionEnabled", Created)]
    [InlineData("_component", null, BadRequest)]
    public async Task Create_takes_only_sections_experiences_and_section_enabled_components(string baseType, string? behavior, HttpStatusCode status)
    {
        var type = await CreateType(baseType, behavior);

        var response = await Post("blueprints", new { displayName = "Other", contentType = type });

        Assert.Equal(status, response.StatusCode);
    }

    [Fact]
    public async Task Get_and_list_return_the_blueprint_and_get_404_for_unknown_keys()
    {
        var key = await CreateBlueprint();

        var found = await Get($"blueprints/{key}");
        var page = await Json(await Get("blueprints?pageSize=1000"));

        Assert.Equal("Hero", (await Json(found)).GetProperty("displayName").GetString());
        Assert.Equal(NotFound, (await Get($"blueprints/{Guid.NewGuid():N}")).StatusCode);
        Assert.Contains(key, page.GetProperty("items").EnumerateArray().Select(x => x.GetProperty("key").GetString()));
    }

    [Fact]
    public async Task Patch_changes_name_and_content_but_not_the_type_and_checks_preconditions()
    {
        var key = await CreateBlueprint();
        var patch = new { displayName = "Renamed", content = new { properties = new { title = new { value = "Changed" } } } };

        var stale = await Client.SendAsync(new(HttpMethod.Patch, $"/_cms/v1/blueprints/{key}")
        {
            Content = JsonContent.Create(patch, mediaType: new("application/merge-patch+json")),
            Headers = { { "If-Match", "\"2000-01-01T00:00:00+00:00\"" } },
        });
        var patched = await Json(await Patch($"blueprints/{key}", patch));
        var retyped = await Patch($"blueprints/{key}", new { contentType = await CreateType("_section") });

        Assert.Equal(PreconditionFailed, stale.StatusCode);
        Assert.Equal("Renamed", patched.GetProperty("displayName").GetString());
        Assert.Equal("Changed", patched.GetProperty("content").GetProperty("properties").GetProperty("title").GetProperty("value").GetString());
        Assert.Equal("contentType", (await Json(retyped)).GetProperty("errors")[0].GetProperty("field").GetString());
        Assert.Equal(NotFound, (await Patch($"blueprints/{Guid.NewGuid():N}", patch)).StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_blueprint_and_removes_it()
    {
        var key = await CreateBlueprint();

        var response = await Delete($"blueprints/{key}");

        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(NotFound, (await Get($"blueprints/{key}")).StatusCode);
    }

    private async Task<string> CreateBlueprint()
    {
        var response = await Post("blueprints", new { displayName = "Hero", contentType = await CreateType("_section") });
        Assert.Equal(Created, response.StatusCode);
        return (await Json(response)).GetProperty("key").GetString()!;
    }

    private async Task<string> CreateType(string baseType, string? behavior = null)
    {
        var key = "T" + Guid.NewGuid().ToString("N")[..12];
        string[] behaviors = behavior is null ? [] : [behavior];
        await Post("contenttypes", new { key, baseType, compositionBehaviors = behaviors, properties = new { title = new { type = "string" } } });
        return key;
    }
}
