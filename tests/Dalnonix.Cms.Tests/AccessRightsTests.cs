/*
 * Experimental access rights routes over HTTP, for administrators only: get (inherited on request),
 * create (conflicts, invalid entries, read-only isInherited), patch and delete (back to inheritance).
 */
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// The class fixture gives all tests of this class one host and one CMS, so each test makes its own
/// page with CreatePage and never relies on lists left by another test.
/// </summary>
public class AccessRightsTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    /// <summary>
    /// The path is relative to "/_cms/v1/", which the helpers put in front, and the content key is
    /// appended to it.
    /// </summary>
    private const string Content = "experimental/accessrights/content/";

    [Fact]
    public async Task Get_returns_explicit_lists_and_inherited_ones_only_with_the_hint()
    {
        // A new page has no list of its own. A plain get of it answers 404. With
        // acceptResource=inherited, the answer is the root's list, marked by the root's key, with
        // a Content-Location that points at the root's route and with Cache-Control no-store. The
        // root's own list is explicit, so its isInherited is false.
        var (key, _) = await CreatePage();

        var root = await Json(await Get(Content + RootKey));
        var plain = await Get(Content + key);
        var inherited = await Get($"{Content}{key}?acceptResource=inherited");

        Assert.False(root.GetProperty("isInherited").GetBoolean());
        Assert.Equal(NotFound, plain.StatusCode);
        Assert.Equal(RootKey, (await Json(inherited)).GetProperty("key").GetString());
        Assert.EndsWith($"/content/{RootKey}", inherited.Content.Headers.ContentLocation!.ToString());
        Assert.True(inherited.Headers.CacheControl!.NoStore);
    }

    [Fact]
    public async Task Get_by_a_user_who_is_not_an_administrator_is_forbidden()
    {
        // Only this client sees the override: the first SignIn role becomes WebEditors. The test
        // expects that to leave the user outside the administrator policy. The shared helpers use
        // the default Client, so the full path is written out here.
        var client = Factory.WithWebHostBuilder(b => b.UseSetting("SignIn:Roles:0", "WebEditors")).CreateClient();

        var response = await client.GetAsync($"/_cms/v1/{Content}{RootKey}");

        Assert.Equal(Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task Create_replaces_inheritance_and_a_second_create_conflicts()
    {
        var (key, _) = await CreatePage();

        var created = await Post(Content + key, Rights("Editors", "role", "read", "edit"));
        var again = await Post(Content + key, Rights("Editors", "role", "read"));

        Assert.Equal(Created, created.StatusCode);
        // EndsWith compares case by case, so the capital "Content" in the Location is part of what
        // is expected. The Content-Location of an inherited get uses lower case.
        Assert.EndsWith($"/Content/{key}", created.Headers.Location!.ToString());
        // The access values come back in the order they were sent.
        Assert.Equal(["read", "edit"], (await Json(created)).GetProperty("entries")[0].GetProperty("access").EnumerateArray().Select(a => a.GetString()));
        // Once the page has an explicit list, another create conflicts, even with different
        // entries.
        Assert.Equal(Conflict, again.StatusCode);
    }

    [Fact]
    public async Task Create_reports_unknown_content_and_invalid_entries()
    {
        var (key, _) = await CreatePage();

        var unknown = await Post($"{Content}{Guid.NewGuid():N}", Rights("Editors", "role", "read"));
        // "bogus" as a type and "fly" as an access give two field errors: the access path comes
        // first, then the type.
        var invalid = await Json(await Post(Content + key, Rights("Editors", "bogus", "fly")));
        // isInherited cannot be set in a create body.
        var inherited = await Json(await Post(Content + key, new { isInherited = true }));

        Assert.Equal(NotFound, unknown.StatusCode);
        Assert.Equal(["entries[0].access[0]", "entries[0].type"], invalid.GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("field").GetString()));
        Assert.Equal("isInherited", inherited.GetProperty("errors")[0].GetProperty("field").GetString());
        // None of the refused creates left a list behind.
        Assert.Equal(NotFound, (await Get(Content + key)).StatusCode);
    }

    [Fact]
    public async Task Patch_replaces_the_entries_of_an_explicit_list_only()
    {
        var (key, _) = await CreatePage();
        await Post(Content + key, Rights("Editors", "role", "read"));

        var patched = await Patch(Content + key, Rights("bob", "user", "publish"));

        Assert.Equal("bob", (await Json(patched)).GetProperty("entries")[0].GetProperty("name").GetString());
        // Patch only changes an explicit list. On a fresh page, which only inherits, it answers
        // 404 and does not create one.
        Assert.Equal(NotFound, (await Patch(Content + (await CreatePage()).Key, Rights("bob", "user", "read"))).StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_removed_entries_and_restores_inheritance()
    {
        var (key, _) = await CreatePage();
        await Post(Content + key, Rights("Editors", "role", "read"));

        var response = await Delete(Content + key);

        Assert.Equal("Editors", (await Json(response)).GetProperty("entries")[0].GetProperty("name").GetString());
        // After the delete the page inherits again, so a plain get and a second delete both answer
        // 404.
        Assert.Equal(NotFound, (await Get(Content + key)).StatusCode);
        Assert.Equal(NotFound, (await Delete(Content + key)).StatusCode);
    }
}
