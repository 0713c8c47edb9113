/*
 * A 200 result for a successful command. When the response is formatted it adds an absolute
 * Content-Location to the named action, when one is set, and the applied preference.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Service.V1.Library;

namespace Dalnonix.Cms.Service.V1;

[DefaultStatusCode(StatusCodes.Status200OK)]
internal class SuccessCommandResult : ObjectResult
{
    public SuccessCommandResult(object? value) : base(value)
    {
        // The DefaultStatusCode attribute only describes the result, so the status that is written
        // comes from setting StatusCode here.
        StatusCode = StatusCodes.Status200OK;
    }

    /// <summary>
    /// The action is looked up on the current request's controller, since the URL is built with
    /// controller set to null; without a name, no Content-Location header is written.
    /// </summary>
    public string? ContentLocationActionName { get; init; }

    public RouteValueDictionary? ContentLocationRouteValues { get; init; }

    public ResponsePreference? PreferenceApplied { get; init; }

    public override void OnFormatting(ActionContext context)
    {
        // The base call runs first, so the status code is applied before the headers are added.
        base.OnFormatting(context);

        if (ContentLocationActionName is not null)
        {
            var request = context.HttpContext.Request;
            var url = context.HttpContext.RequestServices.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(context);
            // Passing the scheme and host makes Action return an absolute URL on the same scheme
            // and host as the request.
            context.HttpContext.Response.Headers.ContentLocation = url.Action(ContentLocationActionName, controller: null, values: ContentLocationRouteValues, protocol: request.Scheme, host: request.Host.ToUriComponent());
        }
        // This runs whether or not a Content-Location was written.
        context.HttpContext.Response.Headers.AppendPreferenceApplied(PreferenceApplied);
    }
}
