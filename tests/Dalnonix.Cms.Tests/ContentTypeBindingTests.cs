/*
 * The content type binding routes over HTTP: list, get, create (type and property checks, save-time
 * validation rewritten to propertyMappings paths, duplicate keys), merge-patch (preconditions) and
 * delete (refused while content is bound through the binding).
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class ContentTypeBindingTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_with_location_and_the_mapping()
    {
        var (from, to) = await CreateTypes();
        var key = NewKey();

        var response = await Post("contenttypebindings", Binding(key, from, to, "title"));

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.EndsWith($"/_cms/v1/ContentTypeBindings/{key}", response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        var binding = await Json(response);
        Assert.Equal(from, binding.GetProperty("from").GetString());
        Assert.Equal("title", binding.GetProperty("propertyMappings").GetProperty("heading").GetProperty("from").GetString());
    }

    [Fact]
    public async Task Get_returns_the_binding_and_404_for_unknown_or_overlong_keys()
    {
        var key = await CreateBinding();

        var found = await Get($"contenttypebindings/{key}");

        Assert.Equal(HttpStatusCode.OK, found.StatusCode);
        Assert.Equal(key, (await Json(found)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get("contenttypebindings/nosuchbinding")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"contenttypebindings/{new string('a', 51)}")).StatusCode);
    }

    [Fact]
    public async Task List_contains_created_bindings()
    {
        var key = await CreateBinding();

        var response = await Get("contenttypebindings?pageSize=1000");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var keys = (await Json(response)).GetProperty("items").EnumerateArray().Select(b => b.GetProperty("key").GetString());
        Assert.Contains(key, keys);
    }

    [Theory]
    [InlineData("NoSuchType", "title", null, "from")]
    [InlineData(null, "nope", null, "propertyMappings['heading'].from")]
    [InlineData(null, "count", null, "propertyMappings.heading")]
    [InlineData(null, "title", "nosuchbinding", "propertyMappings.heading.binding")]
    public async Task Create_reports_unknown_types_properties_and_invalid_mappings_on_their_field(string? from, string source, string? nested, string field)
    {
        var (fromType, toType) = await CreateTypes();

        var response = await Post("contenttypebindings", Binding(NewKey(), from ?? fromType, toType, source, nested));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var errors = (await Json(response)).GetProperty("errors");
        Assert.Equal(field, errors[0].GetProperty("field").GetString());
    }

    [Fact]
    public async Task Create_with_an_existing_key_is_a_conflict()
    {
        var key = await CreateBinding();
        var (from, to) = await CreateTypes();

        var response = await Post("contenttypebindings", Binding(key, from, to, "title"));

        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
    }

    [Fact]
    public async Task Patch_changes_the_mapping_and_checks_preconditions()
    {
        var key = await CreateBinding();
        var lastModified = (await Json(await Get($"contenttypebindings/{key}"))).GetProperty("lastModified").GetString();
        var patch = new { propertyMappings = new { heading = new { from = "body" } } };

        var stale = await Send($"contenttypebindings/{key}", patch, "\"2000-01-01T00:00:00+00:00\"");
        var patched = await Send($"contenttypebindings/{key}", patch, $"\"{lastModified}\"");

        Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
        Assert.Equal(HttpStatusCode.OK, patched.StatusCode);
        Assert.Equal("body", (await Json(patched)).GetProperty("propertyMappings").GetProperty("heading").GetProperty("from").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Patch("contenttypebindings/nosuchbinding", patch)).StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_binding_and_removes_it()
    {
        var key = await CreateBinding();

        var response = await Delete($"contenttypebindings/{key}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"contenttypebindings/{key}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Delete($"contenttypebindings/{key}")).StatusCode);
    }

    [Fact]
    public async Task Delete_of_a_binding_that_content_is_bound_through_is_refused()
    {
        var (from, to) = await CreateTypes();
        var key = NewKey();
        await Post("contenttypebindings", Binding(key, from, to, "title"));
        var source = await CreateContent(from, null);
        var bound = await CreateContent(to, new { contentTypeBinding = key, source = $"cms://content/{source}?locale=en" });

        var response = await Delete($"contenttypebindings/{key}");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var problem = await Json(response);
        Assert.Equal("InvalidOperation", problem.GetProperty("code").GetString());
        Assert.Contains(bound, problem.GetProperty("detail").GetString());
        Assert.Equal(HttpStatusCode.OK, (await Get($"contenttypebindings/{key}")).StatusCode);
    }

    private static string NewKey() => "b" + Guid.NewGuid().ToString("N")[..20];

    private static object Binding(string key, string from, string to, string source, string? nested = null) =>
        new { key, from, to, propertyMappings = new Dictionary<string, object> { ["heading"] = new { from = source, binding = nested } } };

    private async Task<string> CreateBinding()
    {
        var (from, to) = await CreateTypes();
        var key = NewKey();
        Assert.Equal(HttpStatusCode.Created, (await Post("contenttypebindings", Binding(key, from, to, "title"))).StatusCode);
        return key;
    }

    /// <summary>
    /// A source type with string "title" and "body" and integer "count", and a target type with
    /// string "heading".
    /// </summary>
    private async Task<(string From, string To)> CreateTypes()
    {
        var from = "T" + Guid.NewGuid().ToString("N")[..12];
        var to = "T" + Guid.NewGuid().ToString("N")[..12];
        await Post("contenttypes", new { key = from, baseType = "_page", displayName = from, properties = new { title = new { type = "string" }, body = new { type = "string" }, count = new { type = "integer" } } });
        await Post("contenttypes", new { key = to, baseType = "_page", displayName = to, properties = new { heading = new { type = "string" } } });
        return (from, to);
    }

    private async Task<string> CreateContent(string contentType, object? binding)
    {
        var response = await Post("content", new { container = RootKey, contentType, initialVersion = new { locale = "en", displayName = "Item", binding, properties = new { } } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await Json(response)).GetProperty("key").GetString()!;
    }

    private Task<HttpResponseMessage> Send(string path, object body, string ifMatch)
    {
        var request = new HttpRequestMessage(HttpMethod.Patch, "/_cms/v1/" + path)
        {
            Content = new StringContent(JsonSerializer.Serialize(body, JsonSerializerOptions.Web), Encoding.UTF8, "application/merge-patch+json"),
        };
        request.Headers.IfMatch.Add(EntityTagHeaderValue.Parse(ifMatch));
        return Client.SendAsync(request);
    }
}
