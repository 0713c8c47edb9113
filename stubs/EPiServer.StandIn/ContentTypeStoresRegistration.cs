/*
 * Stand-in registration of the content type, property definition, tab and validation settings stores.
 */
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.Framework;
using EPiServer.Validation;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    static void AddContentTypeStores(IServiceCollection services)
    {
        services.AddSingleton<ContentTypeRepository>();
        services.AddSingleton<IContentTypeRepository>(sp => sp.GetRequiredService<ContentTypeRepository>());
        services.AddSingleton<IPropertyDefinitionRepository, PropertyDefinitionRepository>();
        services.AddSingleton<IPropertyDefinitionTypeRepository, PropertyDefinitionTypeRepository>();
        services.AddSingleton<AvailableSettingsRepository>();
        services.AddSingleton<IAvailableSettingsRepository>(sp => sp.GetRequiredService<AvailableSettingsRepository>());
        services.AddSingleton<ContentTypeAvailabilityService>();
        services.AddSingleton<ITabDefinitionRepository, TabDefinitionRepository>();
        services.AddSingleton<GroupDefinitionRepository>();
        services.AddSingleton<ILanguageBranchRepository, LanguageBranchRepository>();

        services.AddSingleton<IContentTypeBaseProvider, ContentTypeBaseProvider>();
        services.AddSingleton<IContentTypeBaseResolver, ContentTypeBaseResolver>();
        services.AddSingleton<IContentTypeModelRepository, ContentTypeModelRepository>();
        services.AddOptions<ContentModelOptions>();

        services.AddSingleton<IContentValidationService, ContentValidationService>();
        services.AddSingleton<IPropertyValidationSettingsRepository, PropertyValidationSettingsRepository>();
        services.AddSingleton<IPropertyValidationSettingsValidator, PropertyValidationSettingsValidator>();

        services.AddSingleton<ContextCache>();
    }
}
