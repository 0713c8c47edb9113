/*
 * Sets the request body size limit for the marked controller or action to the configured media
 * file size limit.
 */
using EPiServer.Core;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Dalnonix.Cms.Service.V1.IsolatedApi;

namespace Dalnonix.Cms.Service.V1.Content;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
internal sealed class MediaSizeLimitAttribute : Attribute, IAuthorizationFilter
{
    /// <summary>
    /// Sets the request body size limit to the configured media file size limit.
    /// </summary>
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var options = context.HttpContext.RequestServices
            .GetRequiredService<HostApplicationOptions<MediaFileOptions>>().Value;
        var feature = context.HttpContext.Features.Get<IHttpMaxRequestBodySizeFeature>();
        // The feature can be absent or already read-only, for example once the body has started
        // being read; then the server's existing limit stays in force.
        if (feature is { IsReadOnly: false })
        {
            feature.MaxRequestBodySize = options.FileSizeLimit;
        }
    }
}
