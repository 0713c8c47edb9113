/*
 * Route constraint for version route values that matches only when the value is present and reads
 * as a positive 64-bit integer.
 */
using System.Globalization;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// A RouteConstraint for contentVersion route values.
/// A contentVersion value must be numeric 
/// </summary>
/// <remarks>
/// Zero and negative numbers are not allowed
/// </remarks>
internal class ContentVersionRouteConstraint : IRouteConstraint
{
	public const string Key = "contentVersion";
	public bool Match(
	HttpContext? httpContext,
	IRouter? route,
	string routeKey,
	RouteValueDictionary values,
	RouteDirection routeDirection)
	{
		static bool isVersion(long v) => v > 0;

        ArgumentNullException.ThrowIfNull(routeKey);
        ArgumentNullException.ThrowIfNull(values);

        if (values.TryGetValue(routeKey, out var objectValue))
        {
            if (objectValue is not null)
            {
                // A boxed long is checked directly, and anything else goes through its
                // invariant-culture text. For example "0042" parses to 42 and matches, while "0",
                // "-3", "1.5" or "abc" fail.
                if (objectValue is long number) return isVersion(number);

                if (long.TryParse(Convert.ToString(objectValue, CultureInfo.InvariantCulture),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out var parsed))
                    return isVersion(parsed);
			}
		}
        return false;
	}
}
