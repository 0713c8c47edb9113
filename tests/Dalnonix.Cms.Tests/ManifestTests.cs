/*
 * Manifest routes over HTTP: export (section filter, read-only items, unknown sections) and import
 * (every section; the data-loss header, whose warning is a section error under a 200).
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// The manifest JSON holds one array per section; the two local helpers read the item keys of one
/// section and the section names in outcomes or errors.
/// </summary>
public class ManifestTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Export_runs_all_or_the_asked_sections_with_read_only_items_on_request_and_refuses_unknown_ones()
    {
        // Without a sections value, the export holds all four sections as arrays.
        var every = await Json(await Get("manifest"));
        // When sections are named, each unasked section comes back as a JSON null, not as an empty
        // array, which the locales check confirms.
        var plain = await Json(await Get("manifest?sections=contentTypes,propertyGroups"));
        // With includeReadOnly=true, the built-in ContentFolder type and Content group appear,
        // which the plain export leaves out.
        var all = await Json(await Get("manifest?sections=contentTypes,propertyGroups&includeReadOnly=true"));
        // One unknown name spoils the whole request, so it is a field error on sections even
        // though locales is valid.
        var unknown = await Get("manifest?sections=locales,bogus");

        Assert.All(["locales", "contentTypes", "propertyGroups", "displayTemplates"], s => Assert.Equal(JsonValueKind.Array, every.GetProperty(s).ValueKind));
        Assert.Equal(JsonValueKind.Null, plain.GetProperty("locales").ValueKind);
        Assert.Equal("sections", await ErrorField(unknown));
        Assert.DoesNotContain("ContentFolder", Keys(plain, "contentTypes"));
        Assert.DoesNotContain("Content", Keys(plain, "propertyGroups"));
        Assert.Contains("ContentFolder", Keys(all, "contentTypes"));
        Assert.Contains("Content", Keys(all, "propertyGroups"));
    }

    [Fact]
    public async Task Import_saves_every_section_and_reports_an_outcome_for_each()
    {
        // The group gets a G key, the template a D key and the content type the default key from
        // NewKey.
        var (group, type, template) = (NewKey("G"), NewKey(), NewKey("D"));

        // The sections refer to each other: the type's title property uses the new group and the
        // template targets the new type, and the outcomes list them in that order.
        var result = await Json(await Post("manifest", new
        {
            locales = new[] { new { key = "sv", displayName = "Swedish", isEnabled = true } },
            propertyGroups = new[] { new { key = group, displayName = "Group" } },
            contentTypes = new[] { new { key = type, baseType = "_page", properties = new { title = new { type = "string", group } } } },
            displayTemplates = new[] { new { key = template, displayName = "Template", contentType = type } },
        }));

        Assert.Empty(result.GetProperty("errors").EnumerateArray());
        Assert.Equal(["locales", "propertyGroups", "contentTypes", "displayTemplates"], Sections(result, "outcomes"));
        Assert.Equal(group, (await Json(await Get($"contenttypes/{type}"))).GetProperty("properties").GetProperty("title").GetProperty("group").GetString());
        Assert.Equal(OK, (await Get($"displaytemplates/{template}")).StatusCode);
    }

    [Fact]
    public async Task Import_of_a_breaking_type_change_needs_the_data_loss_header()
    {
        // The type has title and body, and content then stores a title value, so dropping title
        // would lose saved data.
        var type = await CreateType("_page", new { properties = new { title = new { type = "string" }, body = new { type = "string" } } });
        await Post("content", new { container = RootKey, contentType = type, initialVersion = new { locale = "en", displayName = "Item", properties = new { title = new { value = "Hi" } } } });
        // The manifest redefines the type with only body, which drops title.
        var manifest = new { contentTypes = new[] { new { key = type, baseType = "_page", properties = new { body = new { type = "string" } } } } };

        // Without the header the import still answers 200, but it lists contentTypes under errors
        // and leaves the type unchanged, so kept still has title.
        var warning = await Post("manifest", manifest);
        var kept = (await Json(await Get($"contenttypes/{type}"))).GetProperty("properties");
        // This is the same manifest sent through Client.SendAsync so the
        // cms-ignore-data-loss-warnings header can be attached; with it there are no errors and
        // title is removed.
        var forced = await Json(await Client.SendAsync(new(HttpMethod.Post, "/_cms/v1/manifest")
        {
            Content = JsonContent.Create(manifest),
            Headers = { { "cms-ignore-data-loss-warnings", "true" } },
        }));
        var changed = (await Json(await Get($"contenttypes/{type}"))).GetProperty("properties");

        Assert.Equal(OK, warning.StatusCode);
        Assert.Equal(["contentTypes"], Sections(await Json(warning), "errors"));
        Assert.True(kept.TryGetProperty("title", out _));
        Assert.Empty(forced.GetProperty("errors").EnumerateArray());
        Assert.False(changed.TryGetProperty("title", out _));
    }

    /// <summary>
    /// EnumerateArray throws on a null section, so this is called only for sections that were asked
    /// for.
    /// </summary>
    private static IEnumerable<string?> Keys(JsonElement manifest, string section) =>
        manifest.GetProperty(section).EnumerateArray().Select(x => x.GetProperty("key").GetString());

    /// <summary>
    /// The section order is kept, so the Assert.Equal checks on it also check order.
    /// </summary>
    private static IEnumerable<string?> Sections(JsonElement result, string list) =>
        result.GetProperty(list).EnumerateArray().Select(x => x.GetProperty("section").GetString());
}
