/*
 * The property group routes over HTTP: list (system tabs, source filter), get (public names of
 * the system tabs), create (duplicates, reserved names), merge-patch (read-only source, system
 * groups, preconditions) and delete.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Keys from CreateGroup and NewKey("G") are used for groups this class creates, while Content,
/// Settings and Information are built-in names shared by the host.
/// </summary>
public class PropertyGroupTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task List_merges_system_tabs_and_filters_by_source()
    {
        var key = await CreateGroup();

        var all = Keys(await Json(await Get("propertygroups")));
        // Source filters match without case (DEFAULT finds the group just created), and the
        // unknown "other" adds nothing, so _system gives exactly Content then Settings.
        var own = Keys(await Json(await Get("propertygroups?sources=DEFAULT")));
        var system = Keys(await Json(await Get("propertygroups?sources=_system,other")));

        Assert.Contains(key, all);
        Assert.Contains("Content", all);
        Assert.Contains(key, own);
        Assert.DoesNotContain("Content", own);
        Assert.Equal(["Content", "Settings"], system);
    }

    [Fact]
    public async Task Create_answers_201_and_get_returns_the_group()
    {
        var key = NewKey("G");

        // The sort order of 30 is read back from the fetched group as an integer.
        var created = await Post("propertygroups", new { key, displayName = "SEO", sortOrder = 30 });
        var fetched = await Get($"propertygroups/{key}");

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.EndsWith($"/_cms/v1/PropertyGroups/{key}", created.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(HttpStatusCode.OK, fetched.StatusCode);
        Assert.Equal(30, (await Json(fetched)).GetProperty("sortOrder").GetInt32());
        // The system tab Settings reports _system as its source.
        Assert.Equal("_system", (await Json(await Get("propertygroups/Settings"))).GetProperty("source").GetString());
    }

    [Fact]
    public async Task Create_refuses_taken_and_reserved_keys()
    {
        var key = await CreateGroup();

        var duplicate = await Post("propertygroups", new { key, displayName = "Again" });
        // Information is refused as reserved even though the system list holds only Content and
        // Settings; the 409 detail says so.
        var reserved = await Post("propertygroups", new { key = "Information", displayName = "Mine" });

        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, reserved.StatusCode);
        Assert.Contains("reserved", (await Json(reserved)).GetProperty("detail").GetString());
    }

    [Fact]
    public async Task Patch_updates_name_and_sort_order()
    {
        var key = await CreateGroup();

        var response = await Patch($"propertygroups/{key}", new { displayName = "Search", sortOrder = 40 });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var group = await Json(response);
        Assert.Equal("Search", group.GetProperty("displayName").GetString());
        Assert.Equal(40, group.GetProperty("sortOrder").GetInt32());
    }

    [Fact]
    public async Task Patch_refuses_source_changes_system_groups_stale_preconditions_and_missing_keys()
    {
        var key = await CreateGroup();

        // Changing the source is a field error on source.
        var source = await Patch($"propertygroups/{key}", new { source = "elsewhere" });
        // A system group can't be patched, and this is a 400 with code RestrictedResource rather
        // than a 404 or a 409.
        var system = await Patch("propertygroups/Content", new { displayName = "Mine" });
        var stale = await Send(HttpMethod.Patch, $"propertygroups/{key}", new { displayName = "Stale" }, "If-Match", Stale);
        var missing = await Patch("propertygroups/NoSuchGroup", new { displayName = "None" });

        Assert.Equal("source", await ErrorField(source));
        Assert.Equal(HttpStatusCode.BadRequest, system.StatusCode);
        Assert.Equal("RestrictedResource", (await Json(system)).GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_old_group_then_404_and_spares_system_groups()
    {
        var key = await CreateGroup();

        var stale = await Send(HttpMethod.Delete, $"propertygroups/{key}", null, "If-Match", Stale);
        var deleted = await Delete($"propertygroups/{key}");
        // Deleting a system group is a 400, and Settings is still readable afterwards.
        var system = await Delete("propertygroups/Settings");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(key, (await Json(deleted)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"propertygroups/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"propertygroups/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, system.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Get("propertygroups/Settings")).StatusCode);
    }

    /// <summary>
    /// The display name equals the key, and the 201 is asserted here so a failed setup shows up at
    /// this point.
    /// </summary>
    private async Task<string> CreateGroup()
    {
        var key = NewKey("G");
        var response = await Post("propertygroups", new { key, displayName = key });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return key;
    }
}
