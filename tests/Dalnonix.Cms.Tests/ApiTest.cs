/*
 * Base of the API tests: each test class starts the stand-in host site through its own Program,
 * with a fresh in-memory CMS, and calls the API over HTTP.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public abstract class ApiTest(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    protected const string RootKey = "43f936c99b234ea397b261c538ad07c9";

    protected WebApplicationFactory<Program> Factory { get; } = factory;

    protected HttpClient Client { get; } = factory.CreateClient();

    protected Task<HttpResponseMessage> Get(string path) => Client.GetAsync("/_cms/v1/" + path);

    protected Task<HttpResponseMessage> Post(string path, object? body = null) =>
        Client.PostAsync("/_cms/v1/" + path, body is null ? null : JsonContent(body, "application/json"));

    protected Task<HttpResponseMessage> Patch(string path, object body) =>
        Client.PatchAsync("/_cms/v1/" + path, JsonContent(body, "application/merge-patch+json"));

    protected Task<HttpResponseMessage> Delete(string path) => Client.DeleteAsync("/_cms/v1/" + path);

    protected static async Task<JsonElement> Json(HttpResponseMessage response) =>
        await response.Content.ReadFromJsonAsync<JsonElement>();

    private static StringContent JsonContent(object body, string mediaType) =>
        new(body as string ?? JsonSerializer.Serialize(body, JsonSerializerOptions.Web), Encoding.UTF8, mediaType);
}
