/*
 * The manifest routes over HTTP: export (all sections, a section filter, unknown sections, read-only
 * items) and import (all four sections, per-section errors under a 200, the data-loss header).
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class ManifestTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Export_returns_every_section()
    {
        var type = await CreateType();

        var response = await Get("manifest");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var manifest = await Json(response);
        Assert.Contains("en", Keys(manifest, "locales"));
        Assert.Contains(type, Keys(manifest, "contentTypes"));
        Assert.Equal(JsonValueKind.Array, manifest.GetProperty("propertyGroups").ValueKind);
        Assert.Equal(JsonValueKind.Array, manifest.GetProperty("displayTemplates").ValueKind);
    }

    [Fact]
    public async Task Export_with_a_section_filter_runs_only_those_sections()
    {
        var manifest = await Json(await Get("manifest?sections=locales,displayTemplates"));

        Assert.Contains("en", Keys(manifest, "locales"));
        Assert.Equal(JsonValueKind.Array, manifest.GetProperty("displayTemplates").ValueKind);
        Assert.Equal(JsonValueKind.Null, manifest.GetProperty("contentTypes").ValueKind);
        Assert.Equal(JsonValueKind.Null, manifest.GetProperty("propertyGroups").ValueKind);
    }

    [Fact]
    public async Task Export_with_an_unknown_section_is_a_bad_request()
    {
        var response = await Get("manifest?sections=locales,bogus");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("sections", (await Json(response)).GetProperty("errors")[0].GetProperty("field").GetString());
    }

    [Fact]
    public async Task Export_includes_system_types_and_groups_only_when_read_only_items_are_asked_for()
    {
        var plain = await Json(await Get("manifest?sections=contentTypes,propertyGroups"));
        var all = await Json(await Get("manifest?sections=contentTypes,propertyGroups&includeReadOnly=true"));

        Assert.DoesNotContain("ContentFolder", Keys(plain, "contentTypes"));
        Assert.DoesNotContain("Content", Keys(plain, "propertyGroups"));
        Assert.Contains("ContentFolder", Keys(all, "contentTypes"));
        Assert.Contains("Content", Keys(all, "propertyGroups"));
    }

    [Fact]
    public async Task Import_saves_every_section_and_reports_an_outcome_for_each()
    {
        var suffix = Guid.NewGuid().ToString("N")[..10];
        var group = "G" + suffix;
        var type = "T" + suffix;
        var template = "D" + suffix;

        var response = await Post("manifest", new
        {
            locales = new[] { new { key = "sv", displayName = "Swedish", isEnabled = true } },
            propertyGroups = new[] { new { key = group, displayName = "Group" } },
            contentTypes = new[] { new { key = type, baseType = "_page", displayName = "Imported", properties = new { title = new { type = "string", group } } } },
            displayTemplates = new[] { new { key = template, displayName = "Template", contentType = type } },
        });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var result = await Json(response);
        Assert.Empty(result.GetProperty("errors").EnumerateArray());
        Assert.Equal(["locales", "propertyGroups", "contentTypes", "displayTemplates"], result.GetProperty("outcomes").EnumerateArray().Select(o => o.GetProperty("section").GetString()));
        Assert.Equal(HttpStatusCode.OK, (await Get("locales/sv")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Get($"propertygroups/{group}")).StatusCode);
        Assert.Equal(group, (await Json(await Get($"contenttypes/{type}"))).GetProperty("properties").GetProperty("title").GetProperty("group").GetString());
        Assert.Equal(HttpStatusCode.OK, (await Get($"displaytemplates/{template}")).StatusCode);
    }

    [Fact]
    public async Task Import_reports_section_errors_with_200()
    {
        var response = await Post("manifest", new
        {
            propertyGroups = new[] { new { key = "Content", displayName = "System" } },
            contentTypes = new[] { new { key = "T" + Guid.NewGuid().ToString("N")[..10], baseType = "_page", properties = new { link = new { type = "content", allowedTypes = new[] { "NoSuchType" } } } } },
        });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var result = await Json(response);
        Assert.Equal(["propertyGroups", "contentTypes"], result.GetProperty("errors").EnumerateArray().Select(e => e.GetProperty("section").GetString()));
        Assert.Empty(result.GetProperty("outcomes").EnumerateArray());
    }

    [Fact]
    public async Task Import_of_a_breaking_type_change_needs_the_data_loss_header()
    {
        var type = await CreateType();
        var content = await Post("content", new { container = RootKey, contentType = type, initialVersion = new { locale = "en", displayName = "Item", properties = new { title = new { value = "Hi" } } } });
        Assert.Equal(HttpStatusCode.Created, content.StatusCode);
        var manifest = new { contentTypes = new[] { new { key = type, baseType = "_page", displayName = type, properties = new { body = new { type = "string" } } } } };

        var warned = await Json(await Post("manifest", manifest));
        var kept = (await Json(await Get($"contenttypes/{type}"))).GetProperty("properties");
        var forced = await Json(await Import(manifest, ignoreDataLoss: true));
        var changed = (await Json(await Get($"contenttypes/{type}"))).GetProperty("properties");

        Assert.Equal("contentTypes", warned.GetProperty("errors")[0].GetProperty("section").GetString());
        Assert.True(kept.TryGetProperty("title", out _));
        Assert.Empty(forced.GetProperty("errors").EnumerateArray());
        Assert.False(changed.TryGetProperty("title", out _));
    }

    private static IEnumerable<string?> Keys(JsonElement manifest, string section) =>
        manifest.GetProperty(section).EnumerateArray().Select(x => x.GetProperty("key").GetString());

    private async Task<string> CreateType()
    {
        var key = "T" + Guid.NewGuid().ToString("N")[..12];
        var response = await Post("contenttypes", new { key, baseType = "_page", displayName = key, properties = new { title = new { type = "string" }, body = new { type = "string" } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return key;
    }

    private Task<HttpResponseMessage> Import(object manifest, bool ignoreDataLoss)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/_cms/v1/manifest")
        {
            Content = new StringContent(JsonSerializer.Serialize(manifest, JsonSerializerOptions.Web), Encoding.UTF8, "application/json"),
        };
        request.Headers.Add("cms-ignore-data-loss-warnings", ignoreDataLoss ? "true" : "false");
        return Client.SendAsync(request);
    }
}
