/*
 * Blueprint routes over HTTP: list, get, create (allowed base types, unknown types, reserved and
 * taken keys), patch (fixed content type, preconditions) and delete.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Drives the blueprint endpoints over HTTP. Each test makes its own content types and blueprints,
/// so no test depends on another test's data. A blueprint must name a content type. BlueprintType
/// creates one from a base type and optional composition behaviors, and CreateBlueprint uses it
/// before posting and returns the new key. The tests check status codes, the problem body's detail
/// and code fields, which base types a blueprint accepts, and that a patch may change the name and
/// content but not the content type.
/// </summary>
public class BlueprintTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_and_refuses_taken_reserved_or_unknown()
    {
        // A real `_section` type is needed so that the first post succeeds and the taken-key post
        // fails only because of its key.
        var type = await BlueprintType("_section");

        // No key is posted, so the answer carries a key the server generated. That key is read
        // back and reused to provoke the conflict.
        var response = await Post("blueprints", new { displayName = "Hero", contentType = type, content = new { properties = new { title = new { value = "Hi" } } } });
        var key = (await Json(response)).GetProperty("key").GetString();
        // The content type is valid here, so the 409 can only come from the key already being in
        // use.
        var taken = await Post("blueprints", new { key, contentType = type });
        // This post has both an unknown type and the reserved key. The detail must mention
        // "reserved", so the key check answers before the type check.
        var reserved = await Post("blueprints", new { key = "02b151407e694ac7a7ef838cf1908458", contentType = "NoSuchType" });
        // With no key the only fault is the type. The problem body reports it through its code
        // field, not a field name.
        var unknown = await Post("blueprints", new { contentType = "NoSuchType" });

        Assert.Equal(Created, response.StatusCode);
        Assert.Equal(Conflict, taken.StatusCode);
        Assert.Contains("reserved", (await Json(reserved)).GetProperty("detail").GetString());
        Assert.Equal("InvalidContentType", (await Json(unknown)).GetProperty("code").GetString());
    }

    /// <summary>
    /// Rows: an experience base type is accepted on its own. A component is accepted only when it
    /// carries the sectionEnabled behavior, and without it the post answers 400.
    /// </summary>
    [Theory]
    [InlineData("_experience", null, Created)]
    [InlineData("_component", "sectionEnabled", Created)]
    [InlineData("_component", null, BadRequest)]
    public async Task Create_takes_only_sections_experiences_and_section_enabled_components(string baseType, string? behavior, HttpStatusCode status)
    {
        // When `behavior` is null, BlueprintType sends an empty compositionBehaviors array.
        var type = await BlueprintType(baseType, behavior);

        var response = await Post("blueprints", new { displayName = "Other", contentType = type });

        Assert.Equal(status, response.StatusCode);
    }

    [Fact]
    public async Task Get_and_list_return_the_blueprint()
    {
        var key = await CreateBlueprint();

        var found = await Get($"blueprints/{key}");
        // Other tests add blueprints to the same host, so a page size of 1000 leaves room for the
        // new key on the single page read.
        var page = await Json(await Get("blueprints?pageSize=1000"));

        Assert.Equal("Hero", (await Json(found)).GetProperty("displayName").GetString());
        Assert.Contains(key, Keys(page));
    }

    [Fact]
    public async Task Patch_changes_name_and_content_but_not_the_type_and_checks_preconditions()
    {
        var key = await CreateBlueprint();
        var patch = new { displayName = "Renamed", content = new { properties = new { title = new { value = "Changed" } } } };

        // Sent with an If-Match value that does not match the blueprint, so it is expected to
        // answer 412.
        var stale = await Send(HttpMethod.Patch, $"blueprints/{key}", patch, "If-Match", Stale);
        var patched = await Json(await Patch($"blueprints/{key}", patch));
        // The new `_section` type differs from the blueprint's own type, so the refusal names
        // contentType as the bad field.
        var retyped = await Patch($"blueprints/{key}", new { contentType = await BlueprintType("_section") });

        Assert.Equal(PreconditionFailed, stale.StatusCode);
        Assert.Equal("Renamed", patched.GetProperty("displayName").GetString());
        Assert.Equal("Changed", patched.GetProperty("content").GetProperty("properties").GetProperty("title").GetProperty("value").GetString());
        Assert.Equal("contentType", await ErrorField(retyped));
        // A freshly generated 32-hex-digit key matches no blueprint, so the same patch body
        // answers 404.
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

    /// <summary>
    /// Every blueprint made here gets its own new `_section` type with one string property, title.
    /// </summary>
    private async Task<string> CreateBlueprint() =>
        await KeyOf(await Post("blueprints", new { displayName = "Hero", contentType = await BlueprintType("_section") }));

    private Task<string> BlueprintType(string baseType, string? behavior = null) =>
        CreateType(baseType, new { compositionBehaviors = behavior is null ? [] : new[] { behavior }, properties = new { title = new { type = "string" } } });
}
