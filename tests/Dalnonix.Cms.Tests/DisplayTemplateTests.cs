/*
 * The display template routes over HTTP: list, get, create (generated keys, duplicates, unknown
 * content types), merge-patch of the settings with preconditions, and delete.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Each test makes its own templates through CreateTemplate or NewKey("D") and asserts on the
/// parsed JSON bodies returned by the base class helpers.
/// </summary>
public class DisplayTemplateTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task List_includes_a_created_template()
    {
        // The list may hold templates from other tests, so the check is that this key is among
        // them, not that it is the only one.
        var key = await CreateTemplate();

        var response = await Get("displaytemplates");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(key, Keys(await Json(response)));
    }

    [Fact]
    public async Task Create_answers_201_and_get_returns_the_template_with_its_settings()
    {
        var key = NewKey("D");

        // The settings nest setting, then choices, then choice, each with a displayName; the final
        // assertion reads the deepest choice back, which shows the whole tree was stored.
        var created = await Post("displaytemplates", new { key, displayName = "Wide", contentType = "ContentFolder", settings = new { color = new { displayName = "Color", choices = new { red = new { displayName = "Red" } } } } });
        var fetched = await Get($"displaytemplates/{key}");

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // The Location header is checked only by its end and without case, since its route segment
        // is written DisplayTemplates while the request used lowercase, and the host part is not
        // fixed.
        Assert.EndsWith($"/_cms/v1/DisplayTemplates/{key}", created.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(HttpStatusCode.OK, fetched.StatusCode);
        var template = await Json(fetched);
        Assert.Equal("ContentFolder", template.GetProperty("contentType").GetString());
        Assert.Equal("Red", template.GetProperty("settings").GetProperty("color").GetProperty("choices").GetProperty("red").GetProperty("displayName").GetString());
    }

    [Fact]
    public async Task Create_generates_a_missing_key_and_refuses_duplicates_and_unknown_content_types()
    {
        var key = await CreateTemplate();

        // No key is sent here; the server generates one and returns it in the 201 body, and that
        // key is then fetched to show it was stored.
        var generated = await Post("displaytemplates", new { displayName = "Keyless", baseType = "_component" });
        var duplicate = await Post("displaytemplates", new { key, displayName = "Again" });
        // A fresh key keeps the unknown content type as the only fault, so the 400 with code
        // InvalidContentType can't be mistaken for the duplicate case.
        var unknownType = await Post("displaytemplates", new { key = NewKey("D"), displayName = "Bad", contentType = "NoSuchType" });

        Assert.Equal(HttpStatusCode.Created, generated.StatusCode);
        var generatedKey = (await Json(generated)).GetProperty("key").GetString();
        Assert.Equal(HttpStatusCode.OK, (await Get($"displaytemplates/{generatedKey}")).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, unknownType.StatusCode);
        Assert.Equal("InvalidContentType", (await Json(unknownType)).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Patch_merges_the_settings_and_honours_preconditions()
    {
        var key = await CreateTemplate();

        // In this merge patch, color set to null removes that setting and size adds one; the
        // (object?) cast is needed because an anonymous type member can't be declared from a bare
        // null.
        var patched = await Patch($"displaytemplates/{key}", new { displayName = "Wider", baseType = "_component", settings = new { color = (object?)null, size = new { displayName = "Size" } } });
        // The Stale value goes in If-Match, and the expected answer is 412, so a precondition that
        // doesn't hold must stop the patch.
        var stale = await Send(HttpMethod.Patch, $"displaytemplates/{key}", new { displayName = "Stale" }, "If-Match", Stale);
        var missing = await Patch("displaytemplates/NoSuchTemplate", new { displayName = "None" });

        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        var template = await Json(patched);
        Assert.Equal("_component", template.GetProperty("baseType").GetString());
        // CreateTemplate seeds only color, so after the merge removes color and adds size, size
        // must be the only setting left.
        Assert.Equal(["size"], template.GetProperty("settings").EnumerateObject().Select(p => p.Name));
        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_old_template_then_404()
    {
        var key = await CreateTemplate();

        // The stale delete runs first and must leave the template in place, otherwise the plain
        // delete below would not get 200.
        var stale = await Send(HttpMethod.Delete, $"displaytemplates/{key}", null, "If-Match", Stale);
        var deleted = await Delete($"displaytemplates/{key}");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(key, (await Json(deleted)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"displaytemplates/{key}")).StatusCode);
        // A second delete of the same key is 404 rather than a repeated 200.
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"displaytemplates/{key}")).StatusCode);
    }

    /// <summary>
    /// The template has a fresh D key, its key as display name, one color setting and no content
    /// type; the 201 is asserted here so a failed setup shows up at this point rather than in the
    /// test that uses it.
    /// </summary>
    private async Task<string> CreateTemplate()
    {
        var key = NewKey("D");
        var response = await Post("displaytemplates", new { key, displayName = key, settings = new { color = new { displayName = "Color" } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return key;
    }
}
