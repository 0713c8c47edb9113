/*
 * Experimental approval definition routes over HTTP: get (inherited on request, Administer needed),
 * create (conflicts, invalid definitions), patch (steps, preconditions), delete (not while in review).
 */
using Microsoft.AspNetCore.Mvc.Testing;
using static System.Net.HttpStatusCode;

namespace Dalnonix.Cms.Tests;

public class ApprovalDefinitionTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    /// <summary>
    /// This path is relative to "/_cms/v1/" and is followed by a content key.
    /// </summary>
    private const string Content = "experimental/approvaldefinitions/content/";
    /// <summary>
    /// The definition is enabled and has one step, "Review", with the Editors role as its reviewer.
    /// Each test posts it to a tree of its own, so the shared object never conflicts.
    /// </summary>
    private static readonly object Definition = new { isEnabled = true, steps = new[] { new { name = "Review", reviewers = new[] { new { name = "Editors", type = "role" } } } } };

    [Fact]
    public async Task Create_answers_201_and_refuses_a_second_one_or_unknown_content()
    {
        var (parent, _) = await CreateTree();

        var response = await Post(Content + parent, Definition);
        // A second create on the same item conflicts; a random key in the N format names no
        // content.
        var again = await Post(Content + parent, Definition);
        var unknown = await Post($"{Content}{Guid.NewGuid():N}", Definition);

        Assert.Equal(Created, response.StatusCode);
        Assert.Equal(Conflict, again.StatusCode);
        Assert.Equal(NotFound, unknown.StatusCode);
    }

    [Theory]
    [InlineData("{'steps':[{'name':'S','reviewers':[{'name':'A','type':'role'},{'name':'a','type':'user'}]}]}", "InvalidModel")]
    [InlineData("{'steps':[{'name':'S','reviewers':[{'name':'A','type':'role','locales':['fr']}]}]}", "InvalidOperation")]
    [InlineData("{'steps':[{'name':'S','reviewers':[]}]}", "InvalidModel")]
    public async Task Create_refuses_invalid_definitions(string body, string code)
    {
        var (parent, _) = await CreateTree();

        var response = await Post(Content + parent, body.Replace('\'', '"'));

        Assert.Equal(BadRequest, response.StatusCode);
        Assert.Equal(code, (await Json(response)).GetProperty("code").GetString());
        // None of the refused creates stored a definition.
        Assert.Equal(NotFound, (await Get(Content + parent)).StatusCode);
    }

    [Fact]
    public async Task Get_returns_the_own_definition_or_on_request_the_inherited_one()
    {
        var (parent, child) = await CreateTree();
        await Post(Content + parent, Definition);

        var own = await Json(await Get(Content + parent));
        var plain = await Get(Content + child);
        // The hint value is "inheritance". The access rights routes use "inherited". On the
        // parent's definition, the child answers with isInherited true and a Content-Location of
        // the parent's route.
        var inherited = await Get($"{Content}{child}?acceptResource=inheritance");

        Assert.False(own.GetProperty("isInherited").GetBoolean());
        Assert.Equal(NotFound, plain.StatusCode);
        Assert.True((await Json(inherited)).GetProperty("isInherited").GetBoolean());
        Assert.EndsWith($"/content/{parent}", inherited.Content.Headers.ContentLocation!.ToString());
        Assert.True(inherited.Headers.CacheControl!.NoStore);
    }

    [Fact]
    public async Task Get_without_Administer_on_the_item_is_forbidden()
    {
        // Only this client signs in with WebEditors as its first role, which the test expects to
        // lack Administer on the root.
        var client = Factory.WithWebHostBuilder(b => b.UseSetting("SignIn:Roles:0", "WebEditors")).CreateClient();

        var response = await client.GetAsync($"/_cms/v1/{Content}{RootKey}");

        Assert.Equal(Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task Patch_changes_the_definition_requires_steps_and_checks_preconditions()
    {
        var (parent, child) = await CreateTree();
        await Post(Content + parent, Definition);

        // A stale If-Match gives 412. The next patch, without If-Match, succeeds. As a merge
        // patch, it changes allowSelfApproval and keeps the steps.
        var stale = await Send(HttpMethod.Patch, $"{Content}{parent}", new { allowSelfApproval = true }, "If-Match", Stale);
        var patched = await Patch(Content + parent, new { allowSelfApproval = true });
        // An empty steps array is refused on the "steps" field.
        var noSteps = await Patch(Content + parent, new { steps = Array.Empty<object>() });

        Assert.Equal(PreconditionFailed, stale.StatusCode);
        Assert.True((await Json(patched)).GetProperty("allowSelfApproval").GetBoolean());
        Assert.Equal("steps", await ErrorField(noSteps));
        // The child only inherits, so it has no definition to patch.
        Assert.Equal(NotFound, (await Patch(Content + child, new { allowSelfApproval = true })).StatusCode);
    }

    [Fact]
    public async Task Delete_returns_the_definition_and_removes_it()
    {
        var (parent, _) = await CreateTree();
        await Post(Content + parent, Definition);

        var response = await Delete(Content + parent);

        // The answer is the removed definition, keyed by the content item it belonged to.
        Assert.Equal(parent, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(NotFound, (await Get(Content + parent)).StatusCode);
        Assert.Equal(NotFound, (await Delete(Content + parent)).StatusCode);
    }

    [Fact]
    public async Task Delete_while_approvals_are_in_review_is_a_conflict()
    {
        var (parent, child) = await CreateTree();
        await Post(Content + parent, Definition);
        // The child's first listed version is sent to ":ready". Because the parent's enabled
        // definition reaches the child, the version goes into review rather than being marked
        // ready.
        var version = (await Json(await Get($"content/{child}/versions"))).GetProperty("items")[0].GetProperty("version").GetString();
        Assert.Equal("inReview", (await Json(await Post($"content/{child}/versions/{version}:ready", new { }))).GetProperty("status").GetString());

        var response = await Delete(Content + parent);

        // While that version is in review, the definition cannot be deleted; the get afterwards
        // shows it is still there.
        Assert.Equal(Conflict, response.StatusCode);
        Assert.Equal(OK, (await Get(Content + parent)).StatusCode);
    }

    // A page under the root and a child page under it.
    private async Task<(string Parent, string Child)> CreateTree()
    {
        // The child type is created first so that the parent's type can list it in
        // mayContainTypes. Without that, the child could not be created under the parent.
        var childType = await CreateType("_page");
        var (parent, _) = await CreateContent(await CreateType("_page", new { mayContainTypes = new[] { childType } }));
        return (parent, (await CreateContent(childType, parent)).Key);
    }
}
