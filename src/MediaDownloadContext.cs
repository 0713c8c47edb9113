/*
 * Carries the outcome of a media download command: NotFound reports the missing key and version,
 * and the default result streams the media with its content type.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class MediaDownloadContext : CommandContext<MediaDownload>
{
    public required string Version { get; init; }

    public void NotFound() => NotFound($"Unable to find media for content with key '{Key}' and version '{Version}'.");

    protected override IActionResult CreateDefaultResult()
    {
        return new FileStreamResult(Result.Stream, Result.ContentType);
    }
}
