/*
 * A 201 result for a created resource. When the response is formatted it adds an absolute
 * Location to the named action of the current controller, built from the request's scheme and
 * host, and the applied preference.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Service.V1.Library;

namespace Dalnonix.Cms.Service.V1;

[DefaultStatusCode(StatusCodes.Status201Created)]
internal class CreatedCommandResult : ObjectResult
{
    private readonly string _actionName;
    private readonly object _routeValues;

    public CreatedCommandResult(string actionName, object routeValues, object? value) : base(value)
    {
        _actionName = actionName;
        _routeValues = routeValues;
        StatusCode = StatusCodes.Status201Created;
    }

    public ResponsePreference? PreferenceApplied { get; init; }

    public override void OnFormatting(ActionContext context)
    {
        base.OnFormatting(context);

        var request = context.HttpContext.Request;
        var url = context.HttpContext.RequestServices.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(context);
        context.HttpContext.Response.Headers.Location = url.Action(_actionName, controller: null, values: _routeValues, protocol: request.Scheme, host: request.Host.ToUriComponent());
        context.HttpContext.Response.Headers.AppendPreferenceApplied(PreferenceApplied);
    }
}
