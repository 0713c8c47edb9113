/*
 * Stand-in registration of the property value services: property and block factories, the link
 * attribute rule, the property settings store and the property value converters.
 */
using EPiServer.Construction;
using EPiServer.Core;
using EPiServer.Core.Html.StringParsing;
using EPiServer.Core.PropertySettings;
using EPiServer.DataAccess.Internal;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    static void AddPropertyStores(IServiceCollection services)
    {
        services.AddSingleton<IPropertyDataFactory, PropertyDataFactory>();
        services.AddSingleton<IBlockPropertyFactory, BlockPropertyFactory>();
        services.AddSingleton<ILinkAttributeMatch, LinkAttributeMatch>();
        services.AddSingleton<IPropertySettingsRepository, PropertySettingsRepository>();
        services.AddSingleton<PropertyValueConverterFactory>();
    }
}
