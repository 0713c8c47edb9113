/*
 * Base of the API tests: each test class starts the stand-in host site through its own Program,
 * with a fresh in-memory CMS, and calls the API over HTTP. The helpers here are the ones several
 * test classes share: requests with a header, reading keys and field errors from answers, and
 * creating the content types and items the tests work on.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public abstract class ApiTest(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    protected const string RootKey = "43f936c99b234ea397b261c538ad07c9";

    /// <summary>An If-Match value that no resource's last change matches.</summary>
    protected const string Stale = "\"2000-01-01T00:00:00+00:00\"";

    protected WebApplicationFactory<Program> Factory { get; } = factory;

    protected HttpClient Client { get; } = factory.CreateClient();

    protected Task<HttpResponseMessage> Get(string path) => Client.GetAsync("/_cms/v1/" + path);

    protected Task<HttpResponseMessage> Post(string path, object? body = null) =>
        Client.PostAsync("/_cms/v1/" + path, body is null ? null : JsonContent(body, "application/json"));

    protected Task<HttpResponseMessage> Patch(string path, object body) =>
        Client.PatchAsync("/_cms/v1/" + path, JsonContent(body, "application/merge-patch+json"));

    protected Task<HttpResponseMessage> Delete(string path) => Client.DeleteAsync("/_cms/v1/" + path);

    /// <summary>
    /// Sends a request with an optional JSON body (merge-patch for PATCH) and an optional header.
    /// </summary>
    protected Task<HttpResponseMessage> Send(HttpMethod method, string path, object? body = null, string? header = null, string? value = null)
    {
        var request = new HttpRequestMessage(method, "/_cms/v1/" + path)
        {
            Content = body is null ? null : JsonContent(body, method == HttpMethod.Patch ? "application/merge-patch+json" : "application/json"),
        };
        if (header is not null)
        {
            request.Headers.TryAddWithoutValidation(header, value);
        }
        return Client.SendAsync(request);
    }

    protected static async Task<JsonElement> Json(HttpResponseMessage response) =>
        await response.Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>Asserts a 201 and gives the key of the created resource.</summary>
    protected static async Task<string> KeyOf(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await Json(response)).GetProperty("key").GetString()!;
    }

    /// <summary>Asserts a 400 and gives the field of its first error.</summary>
    protected static async Task<string?> ErrorField(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (await Json(response)).GetProperty("errors")[0].GetProperty("field").GetString();
    }

    /// <summary>The keys of the items on a page.</summary>
    protected static List<string?> Keys(JsonElement page) =>
        [.. page.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("key").GetString())];

    protected static string NewKey(string prefix = "T") => prefix + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// Creates a content type of the base type under a new key, with the members of
    /// <paramref name="extra"/> added to the body.
    /// </summary>
    protected async Task<string> CreateType(string baseType, object? extra = null)
    {
        var key = NewKey();
        var body = JsonSerializer.SerializeToNode(extra ?? new { }, JsonSerializerOptions.Web)!.AsObject();
        body["key"] = key;
        body["baseType"] = baseType;
        body["displayName"] = key;
        Assert.Equal(HttpStatusCode.Created, (await Post("contenttypes", body.ToJsonString())).StatusCode);
        return key;
    }

    /// <summary>Creates an item of the type in the container and gives its key and first version.</summary>
    protected async Task<(string Key, string Version)> CreateContent(string contentType, string container = RootKey, string locale = "en")
    {
        var response = await Post("content", new { container, contentType, initialVersion = new { locale, displayName = "Item" } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var version = (await Json(response)).GetProperty("initialVersion");
        return (version.GetProperty("key").GetString()!, version.GetProperty("version").GetString()!);
    }

    /// <summary>Creates a page, of a new page type with a string property "title", under the root.</summary>
    protected async Task<(string Key, string Version)> CreatePage() =>
        await CreateContent(await CreateType("_page", new { properties = new { title = new { type = "string" } } }));

    /// <summary>An access control list body with one entry.</summary>
    protected static object Rights(string name, string type, params string[] access) =>
        new { entries = new[] { new { name, type, access } } };

    private static StringContent JsonContent(object body, string mediaType) =>
        new(body as string ?? JsonSerializer.Serialize(body, JsonSerializerOptions.Web), Encoding.UTF8, mediaType);
}
