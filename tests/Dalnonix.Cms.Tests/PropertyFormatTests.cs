/*
 * The property format routes over HTTP: the list of public formats and lookup by key, including
 * the public aliases of internal format names.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class PropertyFormatTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task List_gives_the_formats_under_their_public_names()
    {
        var response = await Get("propertyformats");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Formats are listed under public names such as shortString and selectMany, and the
        // internal name String must not appear.
        var keys = (await Json(response)).GetProperty("items").EnumerateArray().Select(i => i.GetProperty("key").GetString()).ToList();
        Assert.Contains("shortString", keys);
        Assert.Contains("selectMany", keys);
        Assert.DoesNotContain("String", keys);
    }

    /// <summary>
    /// The SELECTMANY row shows lookup ignores case, which is why the returned key is compared
    /// without case.
    /// </summary>
    [Theory]
    [InlineData("shortString", "string")]
    [InlineData("categorization", "array")]
    [InlineData("selectOne", "string")]
    [InlineData("SELECTMANY", "array")]
    public async Task Get_resolves_the_public_aliases(string key, string dataType)
    {
        var response = await Get($"propertyformats/{key}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var format = await Json(response);
        Assert.Equal(key, format.GetProperty("key").GetString(), ignoreCase: true);
        Assert.Equal(dataType, format.GetProperty("dataType").GetString());
    }

    [Fact]
    public async Task Get_of_an_unknown_format_is_404()
    {
        Assert.Equal(HttpStatusCode.NotFound, (await Get("propertyformats/NoSuchFormat")).StatusCode);
        // A 256-character key is 404 like any other unknown key, not a different error.
        Assert.Equal(HttpStatusCode.NotFound, (await Get("propertyformats/" + new string('x', 256))).StatusCode);
    }
}
