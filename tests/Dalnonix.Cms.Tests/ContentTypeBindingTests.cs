/*
 * Content type binding routes over HTTP: list, get, create (unknown types and properties, store
 * validation on propertyMappings paths, taken keys), patch (preconditions), delete (bound content).
 */
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Exercises the content type binding routes end to end through the HTTP helpers inherited from
/// ApiTest. Each test makes its own pair of types with CreateTypes and a binding under a key from
/// NewKey, so no test needs data made by another. The Binding helper builds every request body; it
/// maps the target type's single property "heading" from a chosen source property, optionally
/// through a nested binding. Tests then check status codes, the field path an error is reported on,
/// and the JSON the routes return.
/// </summary>
public class ContentTypeBindingTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_answers_201_and_a_second_create_with_the_key_conflicts()
    {
        var (from, to) = await CreateTypes();
        // One key is used for both posts, so the second post asks for a key the first has just
        // taken.
        var key = NewKey("b");

        var response = await Post("contenttypebindings", Binding(key, from, to, "title"));
        var again = await Post("contenttypebindings", Binding(key, from, to, "title"));

        Assert.Equal(Created, response.StatusCode);
        Assert.Equal(Conflict, again.StatusCode);
    }

    [Fact]
    public async Task Get_and_list_return_the_binding()
    {
        var key = await CreateBinding();

        var found = await Get($"contenttypebindings/{key}");
        var page = await Json(await Get("contenttypebindings?pageSize=1000"));

        Assert.Equal(key, (await Json(found)).GetProperty("key").GetString());
        Assert.Contains(key, Keys(page));
    }

    /// <summary>
    /// Rows: an unknown from type is reported on "from"; an unknown source property "nope" on the
    /// bracketed path; the integer "count" mapped onto the string "heading" on the dotted path; an
    /// unknown nested binding key on the nested path.
    /// </summary>
    [Theory]
    [InlineData("NoSuchType", "title", null, "from")]
    [InlineData(null, "nope", null, "propertyMappings['heading'].from")]
    [InlineData(null, "count", null, "propertyMappings.heading")]
    [InlineData(null, "title", "nosuchbinding", "propertyMappings.heading.binding")]
    public async Task Create_reports_unknown_types_properties_and_invalid_mappings_on_their_field(string? from, string source, string? nested, string field)
    {
        var (fromType, toType) = await CreateTypes();

        // A null first column means the row keeps the real from type, so only the row's own fault
        // is present.
        var response = await Post("contenttypebindings", Binding(NewKey("b"), from ?? fromType, toType, source, nested));

        Assert.Equal(field, await ErrorField(response));
    }

    [Fact]
    public async Task Patch_changes_the_mapping_and_checks_preconditions()
    {
        var key = await CreateBinding();
        // Moves heading's source from "title" to "body", which are both strings on the from type.
        var patch = new { propertyMappings = new { heading = new { from = "body" } } };

        // The stale If-Match is sent first, while the binding still maps "title", and is expected
        // to fail with 412.
        var stale = await Send(HttpMethod.Patch, $"contenttypebindings/{key}", patch, "If-Match", Stale);
        var patched = await Patch($"contenttypebindings/{key}", patch);

        Assert.Equal(PreconditionFailed, stale.StatusCode);
        Assert.Equal("body", (await Json(patched)).GetProperty("propertyMappings").GetProperty("heading").GetProperty("from").GetString());
        // A patch of an unknown binding key gives 404.
        Assert.Equal(NotFound, (await Patch("contenttypebindings/nosuchbinding", patch)).StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_binding_and_removes_it()
    {
        var key = await CreateBinding();

        var response = await Delete($"contenttypebindings/{key}");

        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(NotFound, (await Get($"contenttypebindings/{key}")).StatusCode);
    }

    [Fact]
    public async Task Delete_of_a_binding_that_content_is_bound_through_is_refused()
    {
        var (from, to) = await CreateTypes();
        var key = NewKey("b");
        await Post("contenttypebindings", Binding(key, from, to, "title"));
        // The source item is of the from type, so it can feed the binding.
        var (source, _) = await CreateContent(from);
        // The new item is of the target type, and its first version is bound through the binding
        // to the source item at locale en.
        var bound = await KeyOf(await Post("content", new
        {
            container = RootKey, contentType = to,
            initialVersion = new { locale = "en", displayName = "Item", binding = new { contentTypeBinding = key, source = $"cms://content/{source}?locale=en" } },
        }));

        var response = await Delete($"contenttypebindings/{key}");

        Assert.Equal(BadRequest, response.StatusCode);
        // The refusal's detail text has to name the item that is bound through the binding.
        Assert.Contains(bound, (await Json(response)).GetProperty("detail").GetString());
    }

    /// <summary>
    /// The nested binding key is optional and defaults to null, which is what most tests send.
    /// </summary>
    private static object Binding(string key, string from, string to, string source, string? nested = null) =>
        new { key, from, to, propertyMappings = new { heading = new { from = source, binding = nested } } };

    private async Task<string> CreateBinding()
    {
        var (from, to) = await CreateTypes();
        var key = NewKey("b");
        // The 201 is asserted here so that a failed setup shows up at this point and not in a
        // later assertion.
        Assert.Equal(Created, (await Post("contenttypebindings", Binding(key, from, to, "title"))).StatusCode);
        return key;
    }

    // From: strings "title" and "body", integer "count"; to: string "heading".
    private async Task<(string From, string To)> CreateTypes()
    {
        var from = await CreateType("_page", new { properties = new { title = new { type = "string" }, body = new { type = "string" }, count = new { type = "integer" } } });
        return (from, await CreateType("_page", new { properties = new { heading = new { type = "string" } } }));
    }
}
