/*
 * Route constraint that matches only when the named route value exists, is not null, and its
 * invariant-culture string form passes ContentKey.IsValid; a missing or null value fails the
 * match.
 */
using System.Globalization;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

/// <summary>
/// A RouteConstraint for contentKey route values. 
/// A contentKey value must satisfy the <see cref="ContentKey"/> constraints
/// </summary>
internal class ContentKeyRouteConstraint : IRouteConstraint
{
    public const string Key = "contentKey";

	public bool Match(
	HttpContext? httpContext,
	IRouter? route,
	string routeKey,
	RouteValueDictionary values,
	RouteDirection routeDirection)
	{
        ArgumentNullException.ThrowIfNull(routeKey);
        ArgumentNullException.ThrowIfNull(values);

        if (values.TryGetValue(routeKey, out var objValue))
		{
			if (objValue is not null)
			{
				// Non-string values such as a Guid are turned into text first, so they are
				// validated against the same rules as strings.
				string? strValue = Convert.ToString(objValue, CultureInfo.InvariantCulture);

				return strValue != null && ContentKey.IsValid(strValue);
			}
		}
		return false;
	}
}
