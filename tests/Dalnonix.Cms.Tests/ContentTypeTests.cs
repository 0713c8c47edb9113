/*
 * The content type routes over HTTP: list (source and container filters, hidden system types),
 * get, create, merge-patch (read-only fields, system types, breaking changes, preconditions) and
 * delete (dependencies, system types, preconditions).
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Covers the content type routes over HTTP, mostly with fresh types from CreateType and keys from
/// NewKey. The list tests use a large page size so that a just-created type is not pushed onto a
/// later page by types that other tests have made. The system types RootPage and ContentFolder give
/// the cases a new type cannot: a hidden type, a type from another source and a restricted
/// resource. Several tests send one request with a stale If-Match before the real one, so the 412
/// is checked while the type still exists.
/// </summary>
public class ContentTypeTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task List_filters_by_source_and_leaves_out_hidden_system_types()
    {
        var key = await CreateType("_page");

        var all = await Json(await Get("contenttypes?pageSize=1000"));
        var own = await Json(await Get("contenttypes?sources=DEFAULT&pageSize=1000"));

        Assert.Contains(key, Keys(all));
        // RootPage is left out of the list, yet the GET at the end still finds it by key, so it is
        // hidden rather than missing.
        Assert.DoesNotContain("RootPage", Keys(all));
        Assert.Contains("ContentFolder", Keys(all));
        Assert.Contains(key, Keys(own));
        // ContentFolder shows in the unfiltered list but not under sources=DEFAULT, while the new
        // type shows in both.
        Assert.DoesNotContain("ContentFolder", Keys(own));
        Assert.Equal(HttpStatusCode.OK, (await Get("contenttypes/RootPage")).StatusCode);
    }

    [Fact]
    public async Task List_for_a_container_type_gives_the_types_it_may_contain()
    {
        var child = await CreateType("_page");
        // The parent allows exactly one child type, so the filtered list must be exactly that key.
        var parent = await CreateType("_page", new { mayContainTypes = new[] { child } });

        var page = await Json(await Get($"contenttypes?forContainerType={parent}"));
        var unknown = await Json(await Get("contenttypes?forContainerType=NoSuchType"));

        Assert.Equal([child], Keys(page));
        // An unknown container type gives an empty page with totalCount 0 instead of an error.
        Assert.Equal(0, unknown.GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Create_answers_201_with_location_and_get_returns_the_type()
    {
        var key = NewKey();

        var created = await Post("contenttypes", new { key, baseType = "_page", displayName = "Article", properties = new { heading = new { type = "string" } } });
        var fetched = await Get($"contenttypes/{key}");

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // The Location header is compared case-insensitively on its tail only.
        Assert.EndsWith($"/_cms/v1/ContentTypes/{key}", created.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(HttpStatusCode.OK, fetched.StatusCode);
        var type = await Json(fetched);
        Assert.Equal("_page", type.GetProperty("baseType").GetString());
        Assert.Equal("string", type.GetProperty("properties").GetProperty("heading").GetProperty("type").GetString());
    }

    [Fact]
    public async Task Create_refuses_a_taken_key_and_an_unknown_base_type()
    {
        var key = await CreateType("_component");

        var duplicate = await Post("contenttypes", new { key, baseType = "_component", displayName = "Again" });
        var badBase = await Post("contenttypes", new { key = NewKey(), baseType = "_nope", displayName = "Bad" });

        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
        // An unknown base type is a 400 with code InvalidBaseType, while a taken key is a 409.
        Assert.Equal(HttpStatusCode.BadRequest, badBase.StatusCode);
        Assert.Equal("InvalidBaseType", (await Json(badBase)).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Patch_merges_into_the_type_and_honours_preconditions()
    {
        var key = await CreateType("_page", new { properties = new { heading = new { type = "string" } } });
        // The type's lastModified value, wrapped in quotes, is used as the If-Match tag for the
        // first patch.
        var lastModified = (await Json(await Get($"contenttypes/{key}"))).GetProperty("lastModified").GetString();

        // The body holds only summary, so the merge has to keep heading and add summary beside it.
        var patched = await Send(HttpMethod.Patch, $"contenttypes/{key}", new { displayName = "Renamed", properties = new { summary = new { type = "string" } } }, "If-Match", $"\"{lastModified}\"");
        var stale = await Send(HttpMethod.Patch, $"contenttypes/{key}", new { displayName = "Stale" }, "If-Match", Stale);
        // With Prefer return=minimal the patch answers 204 and no body, so the GET at the end
        // checks that the description was still stored.
        var minimal = await Send(HttpMethod.Patch, $"contenttypes/{key}", new { description = "Quiet" }, "Prefer", "return=minimal");

        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        var type = await Json(patched);
        Assert.Equal("Renamed", type.GetProperty("displayName").GetString());
        Assert.True(type.GetProperty("properties").TryGetProperty("heading", out _));
        Assert.True(type.GetProperty("properties").TryGetProperty("summary", out _));
        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, minimal.StatusCode);
        Assert.Equal("Quiet", (await Json(await Get($"contenttypes/{key}"))).GetProperty("description").GetString());
    }

    [Fact]
    public async Task Patch_refuses_read_only_fields_system_types_and_missing_keys()
    {
        var key = await CreateType("_page");

        // baseType and source are read-only: the first is refused with code InvalidBaseType, and
        // the second is reported on the field "source".
        var baseType = await Patch($"contenttypes/{key}", new { baseType = "_component" });
        var source = await Patch($"contenttypes/{key}", new { source = "elsewhere" });
        // ContentFolder is a system type, so even a display name change is refused as
        // RestrictedResource.
        var system = await Patch("contenttypes/ContentFolder", new { displayName = "Mine" });
        var missing = await Patch("contenttypes/NoSuchType", new { displayName = "None" });

        Assert.Equal(HttpStatusCode.BadRequest, baseType.StatusCode);
        Assert.Equal("InvalidBaseType", (await Json(baseType)).GetProperty("code").GetString());
        Assert.Equal("source", await ErrorField(source));
        Assert.Equal(HttpStatusCode.BadRequest, system.StatusCode);
        Assert.Equal("RestrictedResource", (await Json(system)).GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task Patch_with_a_breaking_change_needs_the_data_loss_header()
    {
        var key = await CreateType("_page", new { properties = new { heading = new { type = "string" } } });
        // Changing heading from string to integer counts as a breaking change.
        var change = new { properties = new { heading = new { type = "integer" } } };

        var refused = await Patch($"contenttypes/{key}", change);
        // The cms-ignore-data-loss-warnings header set to true lets the same change through, and
        // the type comes back with the integer property.
        var accepted = await Send(HttpMethod.Patch, $"contenttypes/{key}", change, "cms-ignore-data-loss-warnings", "true");

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        // The refusal lists its reasons under errors, and the first reason has code
        // BreakingChanges.
        Assert.Equal("BreakingChanges", (await Json(refused)).GetProperty("errors")[0].GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
        Assert.Equal("integer", (await Json(accepted)).GetProperty("properties").GetProperty("heading").GetProperty("type").GetString());
    }

    [Fact]
    public async Task Delete_returns_the_old_type_then_404()
    {
        var key = await CreateType("_component");

        // No body, only a stale If-Match, sent while the type still exists.
        var stale = await Send(HttpMethod.Delete, $"contenttypes/{key}", null, "If-Match", Stale);
        var deleted = await Delete($"contenttypes/{key}");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(key, (await Json(deleted)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"contenttypes/{key}")).StatusCode);
        // A second delete of the same key gives 404, the same as the GET.
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"contenttypes/{key}")).StatusCode);
    }

    [Fact]
    public async Task Delete_refuses_types_in_use_and_system_types()
    {
        var used = await CreateType("_component");
        // The new page type refers to used as the content type of a component property, which
        // makes used a dependency.
        await CreateType("_page", new { properties = new { teaser = new { type = "component", contentType = used } } });
        var instantiated = await CreateType("_page");
        // An item of this type now exists, which blocks deleting the type.
        await CreateContent(instantiated);

        var referenced = await Delete($"contenttypes/{used}");
        var withContent = await Delete($"contenttypes/{instantiated}");
        var system = await Delete("contenttypes/ContentFolder");

        Assert.Equal(HttpStatusCode.Conflict, referenced.StatusCode);
        // A type that another type refers to is a 409 with code DependencyConflict, and a type
        // with content is also a 409.
        Assert.Equal("DependencyConflict", (await Json(referenced)).GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.Conflict, withContent.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, system.StatusCode);
        Assert.Equal("RestrictedResource", (await Json(system)).GetProperty("code").GetString());
    }
}
