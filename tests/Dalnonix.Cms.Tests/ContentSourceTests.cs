/*
 * The content source routes over HTTP: list, get, create (base type, key format, required
 * mappings, duplicates), merge-patch with preconditions, and delete (system sources, sources whose
 * content type has content, preconditions).
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Tests the content source endpoints over HTTP. Source builds a request body with fixed mappings
/// (key to "id", displayName to "name"), a chosen base type and an optional key format.
/// CreateSource posts such a body with fresh keys and asserts 201. Creating a source also creates a
/// content type keyed by an underscore plus the source type. The get test reads that type, the
/// clash test reuses its source type under another base type, and the delete test creates content
/// of that type to block deletion. Validation refusals are checked through the field ErrorField
/// reports, and other refusals through status and problem code.
/// </summary>
public class ContentSourceTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task List_includes_a_created_source()
    {
        var key = await CreateSource();

        // A plain list with no paging parameters, so the new key must appear on the default page.
        var response = await Get("contentsources");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(key, Keys(await Json(response)));
    }

    [Fact]
    public async Task Create_answers_201_and_get_returns_the_source_with_its_content_type()
    {
        // The source key and its source type are separate fresh keys. The content type is derived
        // from the source type, not from the source key.
        var key = NewKey("S");
        var sourceType = NewKey("S");

        var created = await Post("contentsources", Source(key, sourceType, "_component", "digits"));
        var fetched = await Get($"contentsources/{key}");

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // Location uses the ContentSources route in mixed case, so the comparison ignores case.
        Assert.EndsWith($"/_cms/v1/ContentSources/{key}", created.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(HttpStatusCode.OK, fetched.StatusCode);
        var source = await Json(fetched);
        Assert.Equal("_component", source.GetProperty("baseType").GetString());
        Assert.Equal("digits", source.GetProperty("propertyMappings").GetProperty("keyFormat").GetString());
        // The generated content type is found under the source type with an underscore in front.
        Assert.Equal(HttpStatusCode.OK, (await Get($"contenttypes/_{sourceType}")).StatusCode);
        // A key of 51 characters answers 404 rather than a validation error.
        Assert.Equal(HttpStatusCode.NotFound, (await Get("contentsources/" + new string('x', 51))).StatusCode);
    }

    [Fact]
    public async Task Create_refuses_duplicates_missing_base_types_missing_mappings_and_clashing_base_types()
    {
        var key = await CreateSource();
        var sourceType = NewKey("S");
        // This source claims `sourceType` with the `_component` base type. The clash post below
        // then reuses the same source type with `_page`.
        await CreateSource(sourceType);

        var duplicate = await Post("contentsources", Source(key, NewKey("S")));
        // Everything is valid except the base type, which is sent as null.
        var noBase = await Post("contentsources", Source(NewKey("S"), NewKey("S"), baseType: null));
        // A body with no propertyMappings at all is refused on the nested key mapping.
        var noMappings = await Post("contentsources", new { key = NewKey("S"), displayName = "None", sourceType = NewKey("S"), baseType = "_component" });
        // The content type for `sourceType` already exists with `_component`. Asking for `_page`
        // is therefore refused on baseType.
        var clash = await Post("contentsources", Source(NewKey("S"), sourceType, "_page"));

        Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
        Assert.Equal("baseType", await ErrorField(noBase));
        Assert.Equal("propertyMappings.key", await ErrorField(noMappings));
        Assert.Equal("baseType", await ErrorField(clash));
    }

    [Fact]
    public async Task Patch_updates_the_source_and_keeps_its_rules()
    {
        var key = await CreateSource();

        // Only keyFormat is sent inside propertyMappings, yet the key mapping is later still "id".
        // Nested objects are merged, not replaced.
        var patched = await Patch($"contentsources/{key}", new { displayName = "Goods", propertyMappings = new { keyFormat = "digitsWithHyphens" } });
        // An explicit null removes the key mapping under merge-patch rules, and a source without
        // one is refused.
        var noMapping = await Patch($"contentsources/{key}", new { propertyMappings = new { key = (string?)null } });
        // Stale is sent as If-Match and does not match the source's tag, so the rename answers
        // 412.
        var stale = await Send(HttpMethod.Patch, $"contentsources/{key}", new { displayName = "Stale" }, "If-Match", Stale);
        var missing = await Patch("contentsources/NoSuchSource", new { displayName = "None" });

        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        var source = await Json(patched);
        Assert.Equal("Goods", source.GetProperty("displayName").GetString());
        Assert.Equal("digitsWithHyphens", source.GetProperty("propertyMappings").GetProperty("keyFormat").GetString());
        Assert.Equal("id", source.GetProperty("propertyMappings").GetProperty("key").GetString());
        Assert.Equal("propertyMappings.key", await ErrorField(noMapping));
        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_old_source_then_404()
    {
        var sourceType = NewKey("S");
        var key = await CreateSource(sourceType);

        // The stale delete sends no body. The next plain delete succeeds, which shows the stale
        // one removed nothing.
        var stale = await Send(HttpMethod.Delete, $"contentsources/{key}", null, "If-Match", Stale);
        var deleted = await Delete($"contentsources/{key}");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(key, (await Json(deleted)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"contentsources/{key}")).StatusCode);
        // A second delete of the same key answers 404, not 200.
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"contentsources/{key}")).StatusCode);
    }

    [Fact]
    public async Task Delete_refuses_system_sources_and_sources_whose_type_has_content()
    {
        // The test expects posting a source keyed ImageItem to succeed, and deleting it later to
        // be refused as restricted.
        Assert.Equal(HttpStatusCode.Created, (await Post("contentsources", Source("ImageItem", NewKey("S")))).StatusCode);
        var sourceType = NewKey("S");
        var used = await CreateSource(sourceType);
        // Content of the source's own type (an underscore plus the source type) is what makes the
        // source count as in use.
        await CreateContent("_" + sourceType);

        var system = await Delete("contentsources/ImageItem");
        var inUse = await Delete($"contentsources/{used}");

        Assert.Equal(HttpStatusCode.BadRequest, system.StatusCode);
        Assert.Equal("RestrictedResource", (await Json(system)).GetProperty("code").GetString());
        Assert.Equal(HttpStatusCode.Conflict, inUse.StatusCode);
        Assert.Equal("DependencyConflict", (await Json(inUse)).GetProperty("code").GetString());
        // The refused delete leaves the source readable.
        Assert.Equal(HttpStatusCode.OK, (await Get($"contentsources/{used}")).StatusCode);
    }

    /// <summary>
    /// The base type defaults to `_component`, and keyFormat is left null unless a test asks for
    /// one.
    /// </summary>
    private static object Source(string key, string sourceType, string? baseType = "_component", string? keyFormat = null) => new
    {
        key,
        displayName = key,
        sourceType,
        baseType,
        propertyMappings = new { key = "id", displayName = "name", keyFormat },
    };

    private async Task<string> CreateSource(string? sourceType = null)
    {
        var key = NewKey("S");
        // A null `sourceType` gets a fresh key, so the derived content type is also new and cannot
        // clash.
        var response = await Post("contentsources", Source(key, sourceType ?? NewKey("S")));
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return key;
    }
}
