/*
 * The locale routes over HTTP: list, get, create (key and route segment rules, duplicates),
 * merge-patch with preconditions and delete (preconditions, locales used by content). Each test
 * works on a culture of its own.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Locale keys are fixed culture names rather than generated keys, so each test's key must be one
/// no other test in this class creates.
/// </summary>
public class LocaleTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task List_includes_a_created_locale()
    {
        await CreateLocale("da");

        var keys = Keys(await Json(await Get("locales")));

        Assert.Contains("da", keys);
        // The test never creates en, yet the list must hold it beside the new da.
        Assert.Contains("en", keys);
    }

    [Fact]
    public async Task Create_answers_201_and_get_returns_the_locale()
    {
        var created = await Post("locales", new { key = "sv", displayName = "Svenska", isEnabled = true, sortOrder = 5, routeSegment = "sv" });
        var fetched = await Get("locales/sv");

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.EndsWith("/_cms/v1/Locales/sv", created.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(HttpStatusCode.OK, fetched.StatusCode);
        var locale = await Json(fetched);
        Assert.Equal("Svenska", locale.GetProperty("displayName").GetString());
        Assert.Equal("sv", locale.GetProperty("routeSegment").GetString());
        // A well-formed culture that was never created answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Get("locales/xx-YY")).StatusCode);
    }

    [Fact]
    public async Task Create_refuses_bad_keys_route_segments_and_duplicates()
    {
        await CreateLocale("fi");

        // Each refused create must name its faulty field: a missing key or a key that isn't a
        // culture faults key, a segment already taken by fi or one with a space and slash faults
        // routeSegment, and a repeated key is a 409 instead.
        var noKey = await Post("locales", new { displayName = "None" });
        var badKey = await Post("locales", new { key = "not a locale!" });
        var duplicate = await Post("locales", new { key = "fi" });
        var takenSegment = await Post("locales", new { key = "nl", routeSegment = "fi" });
        var badSegment = await Post("locales", new { key = "nl", routeSegment = "bad segment/!" });

        Assert.Equal("key", await ErrorField(noKey));
        Assert.Equal("key", await ErrorField(badKey));
        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
        Assert.Equal("routeSegment", await ErrorField(takenSegment));
        Assert.Equal("routeSegment", await ErrorField(badSegment));
        // Both nl attempts were refused, so neither may have left an nl locale behind.
        Assert.Equal(HttpStatusCode.NotFound, (await Get("locales/nl")).StatusCode);
    }

    [Fact]
    public async Task Patch_updates_the_locale_and_honours_preconditions()
    {
        await CreateLocale("de");

        var patched = await Patch("locales/de", new { displayName = "Deutsch", isEnabled = false });
        var stale = await Send(HttpMethod.Patch, "locales/de", new { displayName = "Stale" }, "If-Match", Stale);
        // No test in this class creates it, so patching it must answer 404.
        var missing = await Patch("locales/it", new { displayName = "None" });

        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        var locale = await Json(patched);
        Assert.Equal("Deutsch", locale.GetProperty("displayName").GetString());
        Assert.False(locale.GetProperty("isEnabled").GetBoolean());
        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_old_locale_then_404()
    {
        await CreateLocale("fr");

        // The stale delete is refused with 412 and must keep the locale, so the plain delete after
        // it still finds fr and returns it.
        var stale = await Send(HttpMethod.Delete, "locales/fr", null, "If-Match", Stale);
        var deleted = await Delete("locales/fr");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal("fr", (await Json(deleted)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get("locales/fr")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Delete("locales/fr")).StatusCode);
    }

    [Fact]
    public async Task Delete_of_a_locale_used_by_content_is_a_400_dependency_conflict()
    {
        await CreateLocale("pl");
        // Content of a new _page type in pl ties the locale; its delete is then a 400 with code
        // DependencyConflict, not a 409, and the locale is still readable.
        await CreateContent(await CreateType("_page"), locale: "pl");

        var response = await Delete("locales/pl");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("DependencyConflict", (await Json(response)).GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.OK, (await Get("locales/pl")).StatusCode);
    }

    /// <summary>
    /// The route segment is set equal to the key, which is why the takenSegment case can reuse "fi"
    /// as a segment that is already in use.
    /// </summary>
    private async Task CreateLocale(string key)
    {
        var response = await Post("locales", new { key, isEnabled = true, routeSegment = key });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
    }
}
