/*
 * Content versions over HTTP: the version lists (all, per item, per locale), creating, reading,
 * patching and deleting a version, its previews, the status changes (publish, ready, draft), the
 * approval decisions and the removal of a locale branch.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Covers content versions over HTTP, building on items from CreatePage, which gives an item key
/// and its first version, still a draft. NewVersion adds further versions in a locale, EnsureLocale
/// makes sure a second locale exists, and NewReviewedPage attaches an approval definition before
/// any status change. Status changes are posted to the version path with a suffix such as :publish,
/// :ready, :draft, :approve or :reject, and the tests check the resulting status string. Items and
/// Version read the paged JSON answers shared by the list routes.
/// </summary>
public class ContentVersionTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task All_versions_list_filters_by_status()
    {
        var (key, published) = await CreatePage();
        // Published before the draft is added, so the item holds one version of each status.
        await Post($"content/{key}/versions/{published}:publish");
        var draft = await NewVersion(key);

        var response = await Get("content/versions?statuses=published");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var items = Items(await Json(response));
        // Every item on the page must be published, including items made by other tests, not just
        // the ones created here.
        Assert.All(items, i => Assert.Equal("published", i.GetProperty("status").GetString()));
        Assert.Contains(items, i => Version(i) == published);
        Assert.DoesNotContain(items, i => Version(i) == draft);
    }

    [Fact]
    public async Task All_versions_list_is_empty_when_no_locale_is_usable()
    {
        await CreatePage();

        // "@@" names no usable locale; only the empty page is checked, not the status code.
        var page = await Json(await Get("content/versions?locales=@@"));

        Assert.Empty(Items(page));
    }

    [Fact]
    public async Task Item_versions_list_newest_first()
    {
        var (key, first) = await CreatePage();
        var second = await NewVersion(key);

        var response = await Get($"content/{key}/versions");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The version made second has to come first.
        Assert.Equal([second, first], Items(await Json(response)).Select(Version));
    }

    [Fact]
    public async Task Item_versions_list_is_404_for_an_unknown_key_and_empty_for_the_root()
    {
        // A fresh GUID in N format names no item, which gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"content/{Guid.NewGuid():N}/versions")).StatusCode);

        var root = await Get($"content/{RootKey}/versions");

        // The root container has no versions, which gives 200 with an empty list rather than 404.
        Assert.Equal(HttpStatusCode.OK, root.StatusCode);
        Assert.Empty(Items(await Json(root)));
    }

    [Fact]
    public async Task Create_version_answers_201_with_its_location()
    {
        var (key, first) = await CreatePage();

        var response = await Post($"content/{key}/versions", new { locale = "en", displayName = "Second", properties = new { title = new { value = "Two" } } });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var version = await Json(response);
        Assert.NotEqual(first, Version(version));
        // Location ends with the item key and the new version number.
        Assert.EndsWith($"/{key}/versions/{Version(version)}", response.Headers.Location!.ToString());
        Assert.Equal("Two", version.GetProperty("properties").GetProperty("title").GetProperty("value").GetString());
    }

    [Fact]
    public async Task Create_version_keeps_json_array_items_as_their_text()
    {
        // A page type whose data property is an array of json items.
        var (key, _) = await CreateContent(await CreateType("_page", new { properties = new { data = new { type = "array", items = new { type = "json" } } } }));

        var response = await Post($"content/{key}/versions", new { locale = "en", displayName = "Json", properties = new { data = new { value = new[] { new { a = 1 } } } } });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // The posted object {"a":1} comes back as an array element holding its compact JSON text,
        // not as an object.
        Assert.Equal("{\"a\":1}", (await Json(response)).GetProperty("properties").GetProperty("data").GetProperty("value")[0].GetString());
    }

    [Fact]
    public async Task Create_version_refuses_a_missing_base_a_deleted_item_and_an_unknown_key()
    {
        var (key, _) = await CreatePage();
        var (deleted, _) = await CreatePage();
        await Delete($"content/{deleted}");

        // A base version number that does not exist is a bad request (400), not 404, because the
        // item itself exists.
        var missingBase = await Post($"content/{key}/versions", new { locale = "en", version = "999999", displayName = "X" });
        var ofDeleted = await Post($"content/{deleted}/versions", new { locale = "en", displayName = "X" });
        // Only an unknown item key gives 404; a deleted item gives 400.
        var unknown = await Post($"content/{Guid.NewGuid():N}/versions", new { locale = "en", displayName = "X" });

        Assert.Equal(HttpStatusCode.BadRequest, missingBase.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, ofDeleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Get_version_returns_the_version()
    {
        var (key, version) = await CreatePage();

        var response = await Get($"content/{key}/versions/{version}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = await Json(response);
        Assert.Equal(key, body.GetProperty("key").GetString());
        // The first version is expected to carry the display name Item.
        Assert.Equal("Item", body.GetProperty("displayName").GetString());
    }

    [Fact]
    public async Task Patch_version_changes_a_draft_in_place()
    {
        var (key, version) = await CreatePage();

        var response = await Patch($"content/{key}/versions/{version}", new { displayName = "Patched" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = await Json(response);
        // The version number is unchanged, so the draft was edited in place and not copied into a
        // new version.
        Assert.Equal(version, Version(body));
        Assert.Equal("Patched", body.GetProperty("displayName").GetString());
    }

    [Fact]
    public async Task Patch_version_refuses_a_published_version_a_fixed_field_and_a_stale_precondition()
    {
        // Here the first version stays a draft, because only the newer version is published.
        var (key, draft) = await CreatePage();
        var published = await NewVersion(key);
        await Post($"content/{key}/versions/{published}:publish");

        Assert.Equal(HttpStatusCode.BadRequest, (await Patch($"content/{key}/versions/{published}", new { displayName = "X" })).StatusCode);
        // locale cannot be changed on an existing version, even on a draft.
        Assert.Equal(HttpStatusCode.BadRequest, (await Patch($"content/{key}/versions/{draft}", new { locale = "sv" })).StatusCode);
        var stale = await Send(HttpMethod.Patch, $"content/{key}/versions/{draft}", new { displayName = "X" }, "If-Match", Stale);
        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
    }

    [Fact]
    public async Task Delete_version_removes_a_draft()
    {
        var (key, _) = await CreatePage();
        var draft = await NewVersion(key);

        var response = await Delete($"content/{key}/versions/{draft}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The delete answers with the removed version.
        Assert.Equal(draft, Version(await Json(response)));
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"content/{key}/versions/{draft}")).StatusCode);
    }

    [Fact]
    public async Task Delete_version_refuses_the_published_version()
    {
        var (key, version) = await CreatePage();
        await Post($"content/{key}/versions/{version}:publish");

        var response = await Delete($"content/{key}/versions/{version}");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task Previews_list_the_application_preview_urls_by_page()
    {
        var (key, version) = await CreatePage();
        var application = NewKey("site");
        // The application's entry point is the item, and its one preview format is keyed "any".
        var created = await Post("applications", new
        {
            key = application, displayName = application, type = "website", entryPoint = $"cms://content/{key}",
            hosts = new[] { new { authority = "example.com", type = "primary", preferredUrlScheme = "https" } },
            previewUrlFormats = new Dictionary<string, string> { ["any"] = "/preview/{key}/{version}" },
        });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);

        var response = await Get($"content/{key}/versions/{version}/previews");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var page = await Json(response);
        Assert.Contains(Items(page), p => p.GetProperty("application").GetString() == application
            && p.GetProperty("url").GetString() == $"https://example.com/preview/{key}/{version}");
        var total = page.GetProperty("totalCount").GetInt32();
        // pageIndex counts from zero: with pageSize 1 and, say, totalCount 3, indexes 0 to 2 hold
        // one item each, so index 0 is never empty.
        Assert.Single(Items(await Json(await Get($"content/{key}/versions/{version}/previews?pageSize=1&pageIndex=0"))));
        // Index totalCount is one past the last page, so it has to be empty.
        Assert.Empty(Items(await Json(await Get($"content/{key}/versions/{version}/previews?pageSize=1&pageIndex={total}"))));
    }

    [Fact]
    public async Task Publish_publishes_now_or_schedules_for_later()
    {
        var (key, now) = await CreatePage();
        var later = await NewVersion(key);

        var published = await Post($"content/{key}/versions/{now}:publish");
        // A delayUntil one day ahead makes the version scheduled instead of published.
        var scheduled = await Post($"content/{key}/versions/{later}:publish", new { delayUntil = DateTimeOffset.UtcNow.AddDays(1) });

        Assert.Equal(HttpStatusCode.OK, published.StatusCode);
        Assert.Equal("published", (await Json(published)).GetProperty("status").GetString());
        // The publish answer points at the published version through its Content-Location header.
        Assert.EndsWith($"/{key}/versions/{now}", published.Content.Headers.ContentLocation!.ToString());
        Assert.Equal(HttpStatusCode.OK, scheduled.StatusCode);
        Assert.Equal("scheduled", (await Json(scheduled)).GetProperty("status").GetString());
    }

    [Fact]
    public async Task Ready_and_draft_move_a_version_between_statuses()
    {
        var (key, version) = await CreatePage();

        var ready = await Post($"content/{key}/versions/{version}:ready", new { comment = "Please look" });
        // :draft sends the same version back from ready to draft.
        var draft = await Post($"content/{key}/versions/{version}:draft");

        Assert.Equal(HttpStatusCode.OK, ready.StatusCode);
        Assert.Equal("ready", (await Json(ready)).GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.OK, draft.StatusCode);
        Assert.Equal("draft", (await Json(draft)).GetProperty("status").GetString());
    }

    [Fact]
    public async Task Status_change_refuses_a_disallowed_transition_a_missing_version_and_a_stale_precondition()
    {
        var (key, version) = await CreatePage();
        await Post($"content/{key}/versions/{version}:publish");
        var draft = await NewVersion(key);

        // A published version cannot be moved to ready, which gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post($"content/{key}/versions/{version}:ready")).StatusCode);
        // A missing version with a known item gives 404 here, unlike the 400 for a missing base
        // version when creating one.
        Assert.Equal(HttpStatusCode.NotFound, (await Post($"content/{key}/versions/999999:publish")).StatusCode);
        // The stale precondition is tried on the draft, so the 412 is not caused by a disallowed
        // transition.
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await Send(HttpMethod.Post, $"content/{key}/versions/{draft}:ready", null, "If-Match", Stale)).StatusCode);
    }

    [Fact]
    public async Task Ready_starts_a_review_that_approve_publishes()
    {
        var (key, version) = await NewReviewedPage(allowSelfApproval: true);

        var ready = await Post($"content/{key}/versions/{version}:ready", new { comment = "Please review" });
        var approved = await Post($"content/{key}/versions/{version}:approve", new { comment = "Fine" });

        // With an approval definition in place, :ready gives inReview instead of ready.
        Assert.Equal("inReview", (await Json(ready)).GetProperty("status").GetString());
        Assert.Equal(HttpStatusCode.OK, approved.StatusCode);
        // The definition has one step, so a single approval publishes the version at once.
        Assert.Equal("published", (await Json(approved)).GetProperty("status").GetString());
    }

    [Fact]
    public async Task Reject_marks_a_version_in_review_rejected()
    {
        var (key, version) = await NewReviewedPage(allowSelfApproval: true);
        await Post($"content/{key}/versions/{version}:ready");

        var response = await Post($"content/{key}/versions/{version}:reject", new { comment = "No" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("rejected", (await Json(response)).GetProperty("status").GetString());
    }

    [Fact]
    public async Task Approval_decision_refuses_a_version_not_in_review_and_a_self_approval()
    {
        var (key, version) = await NewReviewedPage(allowSelfApproval: false);

        // Approving before :ready has put the version in review gives 400.
        var notInReview = await Post($"content/{key}/versions/{version}:approve");
        await Post($"content/{key}/versions/{version}:ready");
        var selfApproved = await Post($"content/{key}/versions/{version}:approve");

        Assert.Equal(HttpStatusCode.BadRequest, notInReview.StatusCode);
        // The same client that sent :ready now approves, which is refused with 403 because self
        // approval is off.
        Assert.Equal(HttpStatusCode.Forbidden, selfApproved.StatusCode);
    }

    [Fact]
    public async Task Locale_versions_list_only_that_locale()
    {
        // Another test may already have created sv, so EnsureLocale accepts a conflict as well.
        await EnsureLocale("sv");
        var (key, english) = await CreatePage();
        var swedish = await NewVersion(key, "sv");

        var response = await Get($"content/{key}/locales/sv");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Each locale path lists only the versions in its own locale.
        Assert.Equal([swedish], Items(await Json(response)).Select(Version));
        Assert.Equal([english], Items(await Json(await Get($"content/{key}/locales/en"))).Select(Version));
    }

    [Fact]
    public async Task Delete_locale_removes_a_published_branch()
    {
        await EnsureLocale("sv");
        var (key, english) = await CreatePage();
        await Post($"content/{key}/versions/{english}:publish");
        var swedish = await NewVersion(key, "sv");
        await Post($"content/{key}/versions/{swedish}:publish");

        var response = await Delete($"content/{key}/locales/sv");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The delete answers with the removed locale.
        Assert.Equal("sv", (await Json(response)).GetProperty("locale").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"content/{key}/locales/sv")).StatusCode);
    }

    [Fact]
    public async Task Delete_locale_refuses_the_primary_locale_and_a_locale_without_a_published_version()
    {
        await EnsureLocale("sv");
        var (key, english) = await CreatePage();
        await Post($"content/{key}/versions/{english}:publish");
        await NewVersion(key, "sv");

        // en is the item's primary locale here, and it cannot be removed.
        Assert.Equal(HttpStatusCode.BadRequest, (await Delete($"content/{key}/locales/en")).StatusCode);
        // sv has only a draft, so there is no published branch to remove, which gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"content/{key}/locales/sv")).StatusCode);
    }

    private async Task<(string Key, string Version)> NewReviewedPage(bool allowSelfApproval)
    {
        var page = await CreatePage();
        // One enabled step named Review with the user admin as its reviewer; self approval follows
        // the argument.
        var definition = await Post($"experimental/approvaldefinitions/content/{page.Key}", new
        {
            isEnabled = true, allowSelfApproval,
            steps = new[] { new { name = "Review", reviewers = new[] { new { name = "admin", type = "user" } } } },
        });
        Assert.Equal(HttpStatusCode.Created, definition.StatusCode);
        // The page is returned as CreatePage gave it, still in draft.
        return page;
    }

    private async Task<string> NewVersion(string key, string locale = "en")
    {
        // Only a locale and display name are sent; the 201 is asserted here so that callers get a
        // real version number.
        var response = await Post($"content/{key}/versions", new { locale, displayName = "Next " + locale });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return Version(await Json(response));
    }

    private async Task EnsureLocale(string locale)
    {
        var response = await Post("locales", new { key = locale, displayName = locale, isEnabled = true });
        // Either 201 or 409 means the locale now exists.
        Assert.True(response.StatusCode is HttpStatusCode.Created or HttpStatusCode.Conflict);
    }

    /// <summary>
    /// Copies the page's items into an array so tests can enumerate it more than once.
    /// </summary>
    private static JsonElement[] Items(JsonElement page) => [.. page.GetProperty("items").EnumerateArray()];

    /// <summary>
    /// Reads the version number as a string, as routes and comparisons use it.
    /// </summary>
    private static string Version(JsonElement version) => version.GetProperty("version").GetString()!;
}
