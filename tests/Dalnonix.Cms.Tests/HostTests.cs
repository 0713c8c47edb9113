/*
 * The API started inside the stand-in host: its lists, its OpenAPI document and its experimental
 * controllers answer under /_cms/v1.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class HostTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Locales_list_the_stand_in_language()
    {
        var response = await Get("locales");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var page = await Json(response);
        Assert.Equal("en", page.GetProperty("items")[0].GetProperty("key").GetString());
    }

    [Fact]
    public async Task OpenApi_document_lists_the_content_routes()
    {
        var response = await Get("docs/content-openapi.json");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var document = await Json(response);
        Assert.True(document.GetProperty("paths").TryGetProperty("/Content/{key}", out _));
    }

    [Fact]
    public async Task Experimental_changesets_answer()
    {
        var response = await Get("experimental/changesets");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(0, (await Json(response)).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Experimental_controller_is_not_served_without_its_flag()
    {
        var client = Factory.WithWebHostBuilder(b => b.UseSetting("preview3_changesets_enabled", "false")).CreateClient();

        var response = await client.GetAsync("/_cms/v1/experimental/changesets");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
