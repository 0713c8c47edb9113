/*
 * Stand-in registration of the security, approval, project, blob and other stores.
 */
using EPiServer.Applications;
using EPiServer.Approvals;
using EPiServer.ContentBindings;
using EPiServer.ContentSources;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Blobs;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Security;
using EPiServer.VisualBuilder;
using EPiServer.VisualBuilder.InternalAbstractions;
using EPiServer.VisualBuilder.Validation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    static void AddOtherStores(IServiceCollection services)
    {
        // The principal accessor reads the current request's user through this.
        services.AddHttpContextAccessor();

        services.TryAddSingleton<IPrincipalAccessor, PrincipalAccessor>();
        services.TryAddSingleton<IContentSecurityRepository, ContentSecurityRepository>();
        services.TryAddSingleton<IContentAccessEvaluator, ContentAccessEvaluator>();

        services.TryAddSingleton<IApprovalDefinitionRepository, ApprovalDefinitionRepository>();
        services.TryAddSingleton<IApprovalRepository, ApprovalRepository>();
        services.TryAddSingleton<IApprovalEngine, ApprovalEngine>();

        services.TryAddSingleton<IApplicationRepository, ApplicationRepository>();
        services.TryAddSingleton<IApplicationPreviewResolver, ApplicationPreviewResolver>();
        services.TryAddSingleton<IContentBindingDefinitionRepository, ContentBindingDefinitionRepository>();
        services.TryAddSingleton<IContentSourceModelRepository, ContentSourceModelRepository>();

        // Blob data here lives only in memory and is lost when the process ends, whereas the
        // framework by default stores blobs as files on disk.
        services.TryAddSingleton<IBlobFactory, MemoryBlobFactory>();
        services.TryAddSingleton<IVisitorGroupRepository, VisitorGroupRepository>();

        services.TryAddSingleton<ICompositionMapper, DefaultCompositionMapper>();
        services.TryAddSingleton<CompositionBehaviorProvider>();
        services.TryAddSingleton<ICompositionValidator, CompositionValidator>();

        services.TryAddSingleton<IBlueprintRepository, BlueprintRepository>();
        services.TryAddSingleton<IDisplayTemplateRepository, DisplayTemplateRepository>();
        services.TryAddSingleton<ProjectRepository>();
    }
}
