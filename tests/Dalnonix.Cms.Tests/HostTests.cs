/*
 * Starts the stand-in host site through its own Program and calls it over HTTP.
 */
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dalnonix.Cms.Tests;

public class HostTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Host_starts_and_answers()
    {
        var response = await factory.CreateClient().GetAsync("/");
        Assert.Equal(System.Net.HttpStatusCode.NotFound, response.StatusCode);
    }
}
