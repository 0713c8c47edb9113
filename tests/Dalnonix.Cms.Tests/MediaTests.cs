/*
 * Media over HTTP: multipart uploads that create a media item or a new media version, the
 * download of a version's file, and the refusals of uploads and media keys that don't fit.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using EPiServer.Core;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnonix.Cms.Tests;

/// <summary>
/// Each upload is multipart with a JSON part describing the content, named content unless a test
/// names it otherwise, and a text/plain file part named file.
/// </summary>
public class MediaTests(WebApplicationFactory<Program> factory) : ApiTest(factory)
{
    [Fact]
    public async Task Create_media_stores_the_uploaded_file()
    {
        // The media type accepts only the txt extension.
        var type = await NewMediaType();

        var response = await Upload("content", NewMedia(type), "hello.txt", "hello");

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var version = (await Json(response)).GetProperty("initialVersion");
        // The stored media key ends with the uploaded file's extension.
        Assert.EndsWith(".txt", version.GetProperty("media").GetProperty("key").GetString());
        // The download route is built from the key and version in the create response; the test
        // expects the text/plain type and the exact bytes back.
        var media = await Get($"content/{version.GetProperty("key").GetString()}/versions/{version.GetProperty("version").GetString()}/media");
        Assert.Equal(HttpStatusCode.OK, media.StatusCode);
        Assert.Equal("text/plain", media.Content.Headers.ContentType!.MediaType);
        Assert.Equal("hello", await media.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Create_media_version_uploads_a_new_file()
    {
        var (key, first) = await NewMediaItem("first");

        // A new version takes only a display name plus its file, and the first version's file must
        // still read "first" afterwards.
        var response = await Upload($"content/{key}/versions", new { displayName = "second" }, "second.txt", "second");

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var second = (await Json(response)).GetProperty("version").GetString();
        Assert.EndsWith($"/{key}/versions/{second}", response.Headers.Location!.ToString());
        Assert.Equal("second", await (await Get($"content/{key}/versions/{second}/media")).Content.ReadAsStringAsync());
        Assert.Equal("first", await (await Get($"content/{key}/versions/{first}/media")).Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("media", "content", "hello.exe")]  // extension the media type does not take
    [InlineData("page", "content", "hello.txt")]   // not a media type
    [InlineData("media", "metadata", "hello.txt")] // first part is not named content
    public async Task Create_media_refuses_an_unfit_upload(string typeKind, string partName, string fileName)
    {
        // Rows marked page get a _page type, which is not a media type; the other rows get a media
        // type that accepts only txt.
        var type = typeKind == "media" ? await NewMediaType() : await CreateType("_page");

        var response = await Upload("content", NewMedia(type), fileName, "hello", partName);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task Create_version_refuses_a_media_key_with_no_stored_file()
    {
        var (key, _) = await NewMediaItem("first");

        // A random GUID with .txt names a file that was never uploaded, so the refusal names the
        // media.key field.
        var response = await Post($"content/{key}/versions", new { displayName = "x", media = new { key = Guid.NewGuid().ToString("N") + ".txt" } });

        Assert.Equal("media.key", await ErrorField(response));
    }

    [Fact]
    public async Task Media_of_content_without_a_file_is_404()
    {
        // A page version has no file, so its media route answers 404.
        var (key, version) = await CreatePage();

        var response = await Get($"content/{key}/versions/{version}/media");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task Upload_above_the_size_limit_is_413()
    {
        // The test server enforces no body size limit, so this host runs on Kestrel. The body is
        // refused before it is read, so the media type need not exist there.
        using var kestrel = Factory.WithWebHostBuilder(b => b.ConfigureServices(s => s.Configure<MediaFileOptions>(o => o.FileSizeLimit = 64)));
        // Port 0 lets the operating system pick a free loopback port.
        kestrel.UseKestrel(o => o.Listen(System.Net.IPAddress.Loopback, 0));

        // Expect: 100-continue lets the server refuse the body before the client sends it.
        var client = kestrel.CreateClient();
        client.DefaultRequestHeaders.ExpectContinue = true;

        // The limit set above is 64 bytes and the file alone is 1024 characters; Multipart is
        // called directly because Upload posts through the shared Client, not this Kestrel client.
        var response = await client.PostAsync("/_cms/v1/content", Multipart(NewMedia("Doc"), "big.txt", new string('x', 1024), "content"));

        Assert.Equal(HttpStatusCode.RequestEntityTooLarge, response.StatusCode);
    }

    private async Task<(string Key, string Version)> NewMediaItem(string text)
    {
        // The file name is always first.txt, and only its text changes, so callers can tell
        // versions apart by what they download.
        var response = await Upload("content", NewMedia(await NewMediaType()), "first.txt", text);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var version = (await Json(response)).GetProperty("initialVersion");
        return (version.GetProperty("key").GetString()!, version.GetProperty("version").GetString()!);
    }

    private Task<string> NewMediaType() => CreateType("_media", new { mediaFileExtensions = new[] { "txt" } });

    private static object NewMedia(string type) =>
        new { container = RootKey, contentType = type, initialVersion = new { displayName = "file" } };

    private Task<HttpResponseMessage> Upload(string path, object content, string fileName, string text, string partName = "content") =>
        Client.PostAsync("/_cms/v1/" + path, Multipart(content, fileName, text, partName));

    /// <summary>
    /// JsonSerializerOptions.Web writes camelCase names such as contentType and initialVersion; the
    /// part name decides whether the server finds the content description.
    /// </summary>
    private static MultipartFormDataContent Multipart(object content, string fileName, string text, string partName)
    {
        var file = new ByteArrayContent(Encoding.UTF8.GetBytes(text));
        file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
        return new MultipartFormDataContent
        {
            { new StringContent(JsonSerializer.Serialize(content, JsonSerializerOptions.Web), Encoding.UTF8, "application/json"), partName },
            { file, "file", fileName },
        };
    }
}
