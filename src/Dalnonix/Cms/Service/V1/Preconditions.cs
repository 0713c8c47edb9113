/*
 * The request preconditions for conditional writes, bound from the If-Match and
 * If-Unmodified-Since headers. An If-Match entity tag names the resource's last-modified time
 * (for example "2024-05-01T10:00:00.0000000+00:00") or is "*"; If-Unmodified-Since holds with
 * second precision. Without either header every resource matches.
 */
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Net.Http.Headers;

namespace Dalnonix.Cms.Service.V1;

[ModelBinder(typeof(PreconditionsModelBinder))]
internal sealed class Preconditions
{
    public IList<EntityTagHeaderValue> IfMatch { get; init; } = [];

    public DateTimeOffset? IfUnmodifiedSince { get; init; }

    public bool Matches(DateTimeOffset lastModified)
    {
        if (IfMatch.Count > 0 && !IfMatch.Any(tag => tag.Equals(EntityTagHeaderValue.Any) || (!tag.IsWeak && TagMatches(tag, lastModified))))
        {
            return false;
        }
        if (IfUnmodifiedSince is { } since && lastModified.ToUnixTimeSeconds() > since.ToUnixTimeSeconds())
        {
            return false;
        }
        return true;
    }

    private static bool TagMatches(EntityTagHeaderValue tag, DateTimeOffset lastModified)
    {
        var value = tag.Tag.Value?.Trim('"');
        return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time) && time == lastModified;
    }
}

internal sealed class PreconditionsModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var headers = bindingContext.HttpContext.Request.GetTypedHeaders();
        bindingContext.Result = ModelBindingResult.Success(new Preconditions
        {
            IfMatch = headers.IfMatch,
            IfUnmodifiedSince = headers.IfUnmodifiedSince,
        });
        return Task.CompletedTask;
    }
}
