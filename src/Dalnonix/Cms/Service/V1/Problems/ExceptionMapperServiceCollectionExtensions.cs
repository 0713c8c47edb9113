/*
 * Registers an exception mapper in the API container, together with (once) the MVC exception
 * filter that applies the mappers.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Dalnonix.Cms.Service.V1.Problems;

internal static class ExceptionMapperServiceCollectionExtensions
{
    public static IServiceCollection AddExceptionMapper<TMapper>(this IServiceCollection services)
        where TMapper : class, IExceptionMapper
    {
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IExceptionMapper, TMapper>());
        services.TryAddEnumerable(ServiceDescriptor.Transient<IConfigureOptions<MvcOptions>, ExceptionMapperMvcOptionsSetup>());
        return services;
    }

    private sealed class ExceptionMapperMvcOptionsSetup : IConfigureOptions<MvcOptions>
    {
        public void Configure(MvcOptions options) => options.Filters.Add<ExceptionMapperFilter>();
    }
}
