/*
 * Content nodes over HTTP: create, read, move, wastebasket and permanent delete, copy, undelete,
 * and the item, asset and path lists, with the rules and error answers they rest on.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Tests content nodes through the content routes. Each test builds its own tree under RootKey with
/// CreateFolder, which posts a ContentFolder, and CreateArticle, which first makes sure an Article
/// type based on `_page` exists and then posts an article with a title. A node sits either in a
/// container or, as an asset, under an owner. After create, move, copy, delete and undelete, the
/// tests check where the node ended up through the items, assets and path lists and through reads
/// with acceptResource=removed. The rights tests use a separate host from SeparateHost so they can
/// change that host's sign-in roles.
/// </summary>
public class ContentTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    /// <summary>
    /// Written in the same 32-hex-digit form as generated keys but never created, so every lookup
    /// of it misses.
    /// </summary>
    private const string MissingKey = "0123456789abcdef0123456789abcdef";

    [Fact]
    public async Task Create_returns_the_new_node_and_its_locations()
    {
        // A fresh folder, so the container asserted below can only be this one.
        var folder = await CreateFolder(RootKey);

        var response = await Post("content", Article(folder, "Hello"));

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var node = await Json(response);
        var key = node.GetProperty("key").GetString();
        Assert.EndsWith("/content/" + key, response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        // The version location header must have exactly one value, and it must point under the new
        // node's versions.
        Assert.Contains($"/content/{key}/versions/", response.Headers.GetValues("cms-content-version-location").Single(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(folder, node.GetProperty("container").GetString());
        Assert.Equal("Hello", node.GetProperty("initialVersion").GetProperty("displayName").GetString());
        // The title value "Hi" comes from the Article body, which shows that the initial version's
        // properties were stored.
        Assert.Equal("Hi", node.GetProperty("initialVersion").GetProperty("properties").GetProperty("title").GetProperty("value").GetString());
    }

    [Fact]
    public async Task Create_with_minimal_preference_still_points_at_the_new_node()
    {
        // The client chooses the key here, so Location can be checked even though the minimal
        // response has no body.
        var key = Guid.NewGuid().ToString("N");

        var response = await Send(HttpMethod.Post, "content", Folder(RootKey, key), "Prefer", "return=minimal");

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.EndsWith("/content/" + key, response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        // With `Prefer: return=minimal` the body is empty, but Location is still set.
        Assert.Empty(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Create_with_a_key_in_use_conflicts_even_when_it_is_deleted()
    {
        var key = await CreateFolder(RootKey);

        var taken = await Post("content", Folder(RootKey, key));
        // A plain delete moves the node to the wastebasket. The key stays reserved, so re-creating
        // it conflicts and the detail mentions undeleting.
        await Delete("content/" + key);
        var deleted = await Post("content", Folder(RootKey, key));

        Assert.Equal(HttpStatusCode.Conflict, taken.StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, deleted.StatusCode);
        Assert.Contains("undeleted", (await Json(deleted)).GetProperty("detail").GetString());
    }

    /// <summary>
    /// Each row names a fault and the field the error must report. Both container and owner,
    /// neither, or a missing container are all reported on container.
    /// </summary>
    [Theory]
    [InlineData("both", "container")]
    [InlineData("neither", "container")]
    [InlineData("missingContainer", "container")]
    [InlineData("unknownType", "contentType")]
    [InlineData("notAllowedUnderParent", "contentType")]
    [InlineData("unknownProperty", "initialVersion.properties.nope")]
    public async Task Create_refuses_an_invalid_node(string fault, string field)
    {
        // The article is created for every row so that the notAllowedUnderParent row can place
        // another article directly under it.
        var page = await CreateArticle(await CreateFolder(RootKey));
        object body = fault switch
        {
            "both" => new { container = RootKey, owner = page, contentType = "ContentFolder", initialVersion = new { displayName = "x" } },
            "neither" => new { contentType = "ContentFolder", initialVersion = new { displayName = "x" } },
            "missingContainer" => Folder(MissingKey),
            "unknownType" => new { container = RootKey, contentType = "NoSuchType", initialVersion = new { displayName = "x" } },
            "notAllowedUnderParent" => Article(page, "x"),
            _ => new { container = RootKey, contentType = "ContentFolder", initialVersion = new { displayName = "x", properties = new { nope = new { value = "x" } } } },
        };

        // Every row goes through the same post. Only the reported field is compared, not the
        // status code.
        var response = await Post("content", body);

        Assert.Equal(field, await ErrorField(response));
    }

    [Fact]
    public async Task Get_returns_the_node()
    {
        var folder = await CreateFolder(RootKey);
        var key = await CreateArticle(folder);

        var response = await Get("content/" + key);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var node = await Json(response);
        Assert.Equal(key, node.GetProperty("key").GetString());
        Assert.Equal(folder, node.GetProperty("container").GetString());
        Assert.Equal("Article", node.GetProperty("contentType").GetString());
        Assert.Equal("en", node.GetProperty("primaryLocale").GetString());
    }

    [Fact]
    public async Task Patch_moves_the_node_to_another_container()
    {
        // The node starts one level down, so moving it to `target` is a real change of container.
        var key = await CreateFolder(await CreateFolder(RootKey));
        var target = await CreateFolder(RootKey);

        var response = await Patch("content/" + key, new { container = target });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(target, (await Json(response)).GetProperty("container").GetString());
        Assert.Equal(target, (await Json(await Get("content/" + key))).GetProperty("container").GetString());
        // The move shows up in the target's items list as its only child.
        Assert.Equal([key], Keys(await Json(await Get($"content/{target}/items"))));
    }

    [Fact]
    public async Task Patch_to_an_owner_moves_the_node_into_its_assets()
    {
        var key = await CreateFolder(RootKey);
        var page = await CreateArticle(await CreateFolder(RootKey));

        // Container is set to null explicitly while owner is set. The node then becomes an asset
        // of the page and appears in its assets list.
        var response = await Patch("content/" + key, new { owner = page, container = (string?)null });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(page, (await Json(response)).GetProperty("owner").GetString());
        Assert.Equal([key], Keys(await Json(await Get($"content/{page}/assets"))));
    }

    /// <summary>
    /// Rows: changing the key, changing the content type, moving into a missing container, and
    /// moving below its own child. Each must answer 400 and leave the node where it was.
    /// </summary>
    [Theory]
    [InlineData("key", MissingKey)]
    [InlineData("contentType", "Section")]
    [InlineData("container", MissingKey)]
    [InlineData("container", "below itself")]
    public async Task Patch_refuses_a_change_the_node_does_not_allow(string field, string value)
    {
        var folder = await CreateFolder(RootKey);
        var key = await CreateFolder(folder);
        if (value == "below itself")
        {
            // The marker is swapped for a real child of the node, so the move targets the node's
            // own descendant.
            value = await CreateFolder(key);
        }

        // A dictionary lets each row set a different field name in the patch body.
        var response = await Patch("content/" + key, new Dictionary<string, string> { [field] = value });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The container is still `folder`, which shows the refused patch changed nothing.
        Assert.Equal(folder, (await Json(await Get("content/" + key))).GetProperty("container").GetString());
    }

    [Fact]
    public async Task Patch_takes_merge_patch_bodies_only()
    {
        var key = await CreateFolder(RootKey);

        // Calls the client directly with plain application/json content. The route accepts only
        // merge-patch bodies, so it answers 415.
        var response = await Client.PatchAsync("/_cms/v1/content/" + key, JsonContent.Create(new { container = RootKey }));

        Assert.Equal(HttpStatusCode.UnsupportedMediaType, response.StatusCode);
    }

    [Theory]
    [InlineData("PATCH")]
    [InlineData("DELETE")]
    public async Task Write_with_a_stale_precondition_fails(string method)
    {
        var folder = await CreateFolder(RootKey);
        var key = await CreateFolder(folder);
        // A PATCH moves the node to the root, and a DELETE carries no body. Either would change
        // the container read afterwards if it went through.
        var body = method == "PATCH" ? new { container = RootKey } : null;

        // An If-Unmodified-Since time earlier than the node's creation, so the write must fail its
        // precondition.
        var response = await Send(new HttpMethod(method), "content/" + key, body, "If-Unmodified-Since", "Sat, 01 Jan 2000 00:00:00 GMT");

        Assert.Equal(HttpStatusCode.PreconditionFailed, response.StatusCode);
        Assert.Equal(folder, (await Json(await Get("content/" + key))).GetProperty("container").GetString());
    }

    [Fact]
    public async Task Delete_moves_the_node_to_the_wastebasket()
    {
        var key = await CreateFolder(RootKey);

        var response = await Delete("content/" + key);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(key, (await Json(response)).GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get("content/" + key)).StatusCode);
        // acceptResource=removed lets a read reach a node in the wastebasket. Such a node has a
        // non-null deleted value.
        var removed = await Get($"content/{key}?acceptResource=removed");
        Assert.Equal(HttpStatusCode.OK, removed.StatusCode);
        Assert.NotEqual(JsonValueKind.Null, (await Json(removed)).GetProperty("deleted").ValueKind);
    }

    [Fact]
    public async Task Permanent_delete_removes_a_node_even_from_the_wastebasket()
    {
        var key = await CreateFolder(RootKey);
        await Delete("content/" + key);

        // The cms-permanent-delete header removes a node that is already in the wastebasket.
        var response = await Send(HttpMethod.Delete, "content/" + key, null, "cms-permanent-delete", "true");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Get($"content/{key}?acceptResource=removed")).StatusCode);
        // After a permanent delete even undelete cannot find the key.
        Assert.Equal(HttpStatusCode.NotFound, (await Post($"content/{key}:undelete")).StatusCode);
    }

    [Fact]
    public async Task Copy_creates_a_new_node_in_the_given_container()
    {
        var source = await CreateArticle(await CreateFolder(RootKey));
        var target = await CreateFolder(RootKey);

        var response = await Post($"content/{source}:copy", new { container = target });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var copy = (await Json(response)).GetProperty("key").GetString();
        // A copy always gets its own key. Its Location and container are then checked under that
        // key.
        Assert.NotEqual(source, copy);
        Assert.EndsWith("/content/" + copy, response.Headers.Location!.ToString(), StringComparison.OrdinalIgnoreCase);
        Assert.Equal(target, (await Json(await Get("content/" + copy))).GetProperty("container").GetString());
    }

    [Fact]
    public async Task Copy_without_a_destination_lands_beside_the_source_or_where_it_was_deleted_from()
    {
        var folder = await CreateFolder(RootKey);
        var source = await CreateFolder(folder);

        // With no body, the copy lands in the source's current container.
        var beside = await Post($"content/{source}:copy");
        await Delete("content/" + source);
        // Once the source is deleted, copying it needs acceptResource=removed. Without it the copy
        // answers 404; with it the copy lands in the folder the source was deleted from.
        var hidden = await Post($"content/{source}:copy");
        var restored = await Post($"content/{source}:copy?acceptResource=removed");

        Assert.Equal(HttpStatusCode.Created, beside.StatusCode);
        Assert.Equal(folder, (await Json(beside)).GetProperty("container").GetString());
        Assert.Equal(HttpStatusCode.NotFound, hidden.StatusCode);
        Assert.Equal(HttpStatusCode.Created, restored.StatusCode);
        Assert.Equal(folder, (await Json(restored)).GetProperty("container").GetString());
    }

    [Fact]
    public async Task Copy_to_an_owner_creates_its_asset_folder()
    {
        var source = await CreateFolder(RootKey);
        var page = await CreateArticle(await CreateFolder(RootKey));

        // The page has no asset folder yet. Copying to it as owner creates one, so the page's
        // assets then hold exactly one item.
        var response = await Post($"content/{source}:copy", new { owner = page });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        Assert.Equal(page, (await Json(response)).GetProperty("owner").GetString());
        Assert.Equal(1, (await Json(await Get($"content/{page}/assets"))).GetProperty("totalCount").GetInt32());
    }

    /// <summary>
    /// Rows: container and owner together, a missing container, and a plain folder used as owner. A
    /// plain folder is refused, unlike the article owner in the test above.
    /// </summary>
    [Theory]
    [InlineData("both")]
    [InlineData("missingContainer")]
    [InlineData("ownerWithoutAssets")]
    public async Task Copy_refuses_an_invalid_destination(string fault)
    {
        var source = await CreateFolder(RootKey);
        var folder = await CreateFolder(RootKey);
        object body = fault switch
        {
            "both" => new { container = folder, owner = folder },
            "missingContainer" => new { container = MissingKey },
            _ => new { owner = folder },
        };

        var response = await Post($"content/{source}:copy", body);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The folder's empty items list shows that no copy landed there before the refusal.
        Assert.Equal(0, (await Json(await Get($"content/{folder}/items"))).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Undelete_restores_the_node_to_its_container()
    {
        var folder = await CreateFolder(RootKey);
        var key = await CreateFolder(folder);
        await Delete("content/" + key);

        var response = await Post($"content/{key}:undelete");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Undelete answers Content-Location, not Location, pointing at the restored node.
        Assert.EndsWith("/content/" + key, response.Content.Headers.ContentLocation!.ToString(), StringComparison.OrdinalIgnoreCase);
        var node = await Json(response);
        Assert.Equal(folder, node.GetProperty("container").GetString());
        // After the restore the deleted value is null again and a normal read succeeds.
        Assert.Equal(JsonValueKind.Null, node.GetProperty("deleted").ValueKind);
        Assert.Equal(HttpStatusCode.OK, (await Get("content/" + key)).StatusCode);
    }

    [Fact]
    public async Task Undelete_of_a_node_that_is_not_deleted_leaves_it_in_place()
    {
        var folder = await CreateFolder(RootKey);
        var key = await CreateFolder(folder);

        // Undelete of a live node still answers 200, and the node keeps its container.
        var response = await Post($"content/{key}:undelete");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(folder, (await Json(response)).GetProperty("container").GetString());
    }

    [Fact]
    public async Task Undelete_of_a_node_deleted_with_its_container_asks_for_the_container_first()
    {
        var folder = await CreateFolder(RootKey);
        var key = await CreateFolder(folder);
        // Deleting the folder takes its child into the wastebasket with it. Restoring the child
        // alone answers 400 and leaves it unreadable.
        await Delete("content/" + folder);

        var response = await Post($"content/{key}:undelete");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Get("content/" + key)).StatusCode);
    }

    [Fact]
    public async Task Items_lists_the_children_filtered_by_type_and_paged()
    {
        var folder = await CreateFolder(RootKey);
        var child = await CreateFolder(folder);
        var page = await CreateArticle(folder);

        var all = await Json(await Get($"content/{folder}/items"));
        // `_page` filters by base type, so only the article matches. In the next query the unknown
        // type name is ignored and only the folder matches.
        var byBaseType = await Json(await Get($"content/{folder}/items?contentTypes=_page"));
        var byTypes = await Json(await Get($"content/{folder}/items?contentTypes=ContentFolder,NoSuchType"));
        // The child folder was created before the article. With pageSize 1, pageIndex 1 is the
        // second child, so it holds the article, while totalCount still counts both.
        var secondPage = await Json(await Get($"content/{folder}/items?pageSize=1&pageIndex=1"));

        Assert.Equal(2, all.GetProperty("totalCount").GetInt32());
        Assert.Equal([page], Keys(byBaseType));
        Assert.Equal([child], Keys(byTypes));
        Assert.Equal(2, secondPage.GetProperty("totalCount").GetInt32());
        Assert.Equal([page], Keys(secondPage));
    }

    [Fact]
    public async Task Assets_lists_what_the_item_owns_and_nothing_without_an_asset_folder()
    {
        var page = await CreateArticle(await CreateFolder(RootKey));
        var bare = await CreateArticle(await CreateFolder(RootKey));
        // Posting with an owner instead of a container makes the node an asset of the page.
        var created = await Json(await Post("content", new { owner = page, contentType = "ContentFolder", initialVersion = new { displayName = "asset" } }));

        var response = await Get($"content/{page}/assets");
        // `bare` never got an asset folder, yet its assets list answers 200 with zero items rather
        // than an error.
        var empty = await Get($"content/{bare}/assets");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var asset = (await Json(response)).GetProperty("items").EnumerateArray().Single();
        Assert.Equal(created.GetProperty("key").GetString(), asset.GetProperty("key").GetString());
        Assert.Equal(page, asset.GetProperty("owner").GetString());
        Assert.Equal(HttpStatusCode.OK, empty.StatusCode);
        Assert.Equal(0, (await Json(empty)).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Path_lists_the_ancestors_below_the_root_then_the_item()
    {
        var outer = await CreateFolder(RootKey);
        var inner = await CreateFolder(outer);
        var key = await CreateArticle(inner);

        var response = await Get($"content/{key}/path");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The path runs from the outermost folder down to the item itself and leaves out the root.
        // The root's own path is therefore empty.
        Assert.Equal([outer, inner, key], Keys(await Json(response)));
        Assert.Equal(0, (await Json(await Get($"content/{RootKey}/path"))).GetProperty("totalCount").GetInt32());
    }

    [Theory]
    [InlineData("GET", "")]
    [InlineData("GET", "/items")]
    [InlineData("GET", "/assets")]
    [InlineData("GET", "/path")]
    [InlineData("PATCH", "")]
    [InlineData("DELETE", "")]
    [InlineData("POST", ":copy")]
    [InlineData("POST", ":undelete")]
    public async Task Missing_key_is_not_found(string method, string suffix)
    {
        // Only PATCH needs a body. Every row must answer 404 for the missing key before any other
        // check.
        var response = await Send(new HttpMethod(method), $"content/{MissingKey}{suffix}", method == "PATCH" ? new { container = RootKey } : null);

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Theory]
    [InlineData("PATCH", "")]
    [InlineData("DELETE", "")]
    [InlineData("POST", ":copy")]
    [InlineData("POST", ":undelete")]
    public async Task System_root_cannot_be_changed(string method, string suffix)
    {
        // The PATCH body aims at MissingKey, but the answer must be RestrictedResource. The root
        // rule answers before the container lookup.
        var response = await Send(new HttpMethod(method), $"content/{RootKey}{suffix}", method == "PATCH" ? new { container = MissingKey } : null);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("RestrictedResource", (await Json(response)).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Writes_without_the_rights_are_forbidden()
    {
        // Both folders are created under the host's default roles. Only afterwards is the role
        // switched to Editors, which lacks the write rights.
        var (client, configuration) = SeparateHost();
        var folder = await KeyOf(await client.PostAsJsonAsync("/_cms/v1/content", Folder(RootKey)));
        var target = await KeyOf(await client.PostAsJsonAsync("/_cms/v1/content", Folder(RootKey)));
        configuration["SignIn:Roles:0"] = "Editors";

        var create = await client.PostAsJsonAsync("/_cms/v1/content", Folder(folder));
        // The body is built by hand with the merge-patch media type, because this client bypasses
        // the shared request helpers.
        var move = await client.PatchAsync("/_cms/v1/content/" + folder, new StringContent($$"""{"container":"{{target}}"}""", Encoding.UTF8, "application/merge-patch+json"));
        var copy = await client.PostAsJsonAsync($"/_cms/v1/content/{folder}:copy", new { container = target });
        var delete = await client.DeleteAsync("/_cms/v1/content/" + folder);

        Assert.Equal(HttpStatusCode.Forbidden, create.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, move.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, copy.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, delete.StatusCode);
        // Reads are still allowed. The target's empty items list confirms that neither the move
        // nor the copy went through.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/_cms/v1/content/" + folder)).StatusCode);
        Assert.Equal(0, (await (await client.GetAsync($"/_cms/v1/content/{target}/items")).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Reads_below_an_unreadable_container_are_forbidden()
    {
        var (client, configuration) = SeparateHost();
        var folder = await KeyOf(await client.PostAsJsonAsync("/_cms/v1/content", Folder(RootKey)));
        var key = await KeyOf(await client.PostAsJsonAsync("/_cms/v1/content", Folder(folder)));
        // Access rights naming Administrators are set on the folder, and rights naming Everyone on
        // the child. Both are posted before the role switch.
        await client.PostAsJsonAsync("/_cms/v1/experimental/accessrights/content/" + folder, Rights("Administrators", "role", "read"));
        await client.PostAsJsonAsync("/_cms/v1/experimental/accessrights/content/" + key, Rights("Everyone", "role", "read"));
        configuration["SignIn:Roles:0"] = "Editors";

        // The child itself is readable. Its path, which includes the folder, is forbidden, and so
        // are the folder and its items.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/_cms/v1/content/" + key)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/_cms/v1/content/{key}/path")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/_cms/v1/content/" + folder)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/_cms/v1/content/{folder}/items")).StatusCode);
    }

    private (HttpClient Client, IConfiguration Configuration) SeparateHost()
    {
        // An empty configure callback still builds a new host. Its configuration can be changed
        // without affecting the shared client.
        var host = Factory.WithWebHostBuilder(_ => { });
        return (host.CreateClient(), host.Services.GetRequiredService<IConfiguration>());
    }

    private static object Folder(string container, string? key = null) =>
        new { key, container, contentType = "ContentFolder", initialVersion = new { displayName = "Folder" } };

    private static object Article(string container, string displayName) =>
        new { container, contentType = "Article", initialVersion = new { locale = "en", displayName, properties = new { title = new { value = "Hi" } } } };

    private async Task<string> CreateFolder(string container) => await KeyOf(await Post("content", Folder(container)));

    private async Task<string> CreateArticle(string container)
    {
        // Every call tries to create the Article type. A 409 means it already exists from an
        // earlier call on the same host, which is also fine; the status text is the assertion
        // message.
        var type = await Post("contenttypes", new { key = "Article", baseType = "_page", displayName = "Article", properties = new { title = new { type = "string" } } });
        Assert.True(type.StatusCode is HttpStatusCode.Created or HttpStatusCode.Conflict, type.StatusCode.ToString());
        return await KeyOf(await Post("content", Article(container, "Article")));
    }
}
