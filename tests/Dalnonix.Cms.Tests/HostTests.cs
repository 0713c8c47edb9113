/*
 * The API started inside the stand-in host: its OpenAPI document describes it as it answers under
 * /_cms/v1, and its experimental controllers are served only with their flag.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class HostTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task OpenApi_document_lists_the_content_routes()
    {
        var response = await Get("docs/content-openapi.json");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var document = await Json(response);
        var paths = document.GetProperty("paths");
        Assert.True(paths.TryGetProperty("/Content/{key}", out _));

        // Its server and paths reach the API; PATCH bodies are merge patches; the header-bound
        // preferences and preconditions are no query values.
        var server = document.GetProperty("servers")[0].GetProperty("url").GetString();
        Assert.Equal(HttpStatusCode.OK, (await Client.GetAsync(server + "/Locales")).StatusCode);
        Assert.True(paths.GetProperty("/Locales/{key}").GetProperty("patch").GetProperty("requestBody")
            .GetProperty("content").TryGetProperty("application/merge-patch+json", out _));
        var queryValues = paths.EnumerateObject()
            .SelectMany(path => path.Value.EnumerateObject())
            .Where(operation => operation.Value.TryGetProperty("parameters", out _))
            .SelectMany(operation => operation.Value.GetProperty("parameters").EnumerateArray())
            .Where(parameter => parameter.GetProperty("in").GetString() == "query")
            .Select(parameter => parameter.GetProperty("name").GetString());
        Assert.DoesNotContain("prefer", queryValues);
        Assert.DoesNotContain("preconditions", queryValues);
    }

    [Fact]
    public async Task Experimental_controller_is_not_served_without_its_flag()
    {
        var client = Factory.WithWebHostBuilder(b => b.UseSetting("preview3_changesets_enabled", "false")).CreateClient();

        var response = await client.GetAsync("/_cms/v1/experimental/changesets");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
