/*
 * A 201 result for new content. When the response is formatted, it adds a Location header to the
 * GetNode route for the key, a version link header when a version is known, and the applied
 * preference. Route URLs are absolute, built from the request's scheme and host.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;
using Dalnonix.Cms.Service.V1.Library;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Represents an ObjectResult that when executed will produce a Created ( 201 ) Response.
/// </summary>
[DefaultStatusCode(DefaultStatusCode)]
internal class CreatedContentCommandResult : ObjectResult
{
    private const int DefaultStatusCode = StatusCodes.Status201Created;

    public CreatedContentCommandResult(object value) : base(value)
    {
        // Set directly as well as by the attribute, so StatusCode is filled even before
        // formatting.
        StatusCode = DefaultStatusCode;
    }

    public required string Key { get; init; }
    public string? Version { get; init; }
    public IUrlHelper? UrlHelper { get; set; }
    public ResponsePreference PreferenceApplied { get; init; }

    /// <inheritdoc />
    public override void OnFormatting(ActionContext context)
    {
        base.OnFormatting(context);

        HttpRequest request = context.HttpContext.Request;

        // An assigned helper is used as is; otherwise one is made from the request services for
        // this action context.
        IUrlHelper url = UrlHelper ?? context.HttpContext.RequestServices.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(context);

        string? host = request.Host.ToUriComponent();
        string? location = url.Action("GetNode", controller: null, values: new { Key }, protocol: request.Scheme, host: host);
        context.HttpContext.Response.Headers.Location = location;

        // Without a version only the item link is sent.
        if (Version is not null)
        {
            string? versionLocation = url.Action("GetVersion", controller: null, values: new { Key, Version }, protocol: request.Scheme, host: host);
            context.HttpContext.Response.Headers.Append("cms-content-version-location", versionLocation);
        }

        // Reports which preference was applied, such as a returned representation.
        context.HttpContext.Response.Headers.AppendPreferenceApplied(PreferenceApplied);
    }
}
