/*
 * Route constraint registered under the name in Key. It matches only when the route value exists,
 * is not null, and its invariant-culture string passes IsValidName(false).
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Dalnonix.Cms.Extensions;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// Route constraint for checking whether a route value is a valid locale name.
/// </summary>
internal class LocaleRouteConstraint : IRouteConstraint
{
    /// <summary>
    /// Route constraint name.
    /// </summary>
    public const string Key = "locale";

    /// <summary>
    /// Match the route value to a valid locale name.
    /// </summary>
    /// <param name="httpContext">The HTTP context.</param>
    /// <param name="route">The route.</param>
    /// <param name="routeKey">The route key.</param>
    /// <param name="values">The values.</param>
    /// <param name="routeDirection">The route direction.</param>
    public bool Match(HttpContext? httpContext, IRouter? route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
    {
        ArgumentNullException.ThrowIfNull(routeKey, nameof(routeKey));
        ArgumentNullException.ThrowIfNull(values, nameof(values));
        // A missing key and a null value both fail the match. Non-string values are formatted with
        // the invariant culture, so the server culture does not affect the result.
        return values.TryGetValue(routeKey, out object? value) && 
            value is not null && 
            Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).IsValidName(false);
    }
}
