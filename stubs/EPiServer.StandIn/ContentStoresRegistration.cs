/*
 * Stand-in registration of the content stores: the content store behind the content repository and
 * loader, version repository, permanent links, restore records and content nodes, with the asset,
 * root and ancestor helpers, the status transition evaluator, the media file validator and options,
 * and the URL segment generator.
 */
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public static partial class StandInServiceCollectionExtensions
{
    static void AddContentStores(IServiceCollection services)
    {
        services.AddSingleton(sp => new ContentStore(sp));
        services.AddSingleton<IContentRepository>(sp => sp.GetRequiredService<ContentStore>());
        services.AddSingleton<IContentLoader>(sp => sp.GetRequiredService<ContentStore>());
        services.AddSingleton<IContentVersionRepository>(sp => new ContentVersionRepository(sp.GetRequiredService<ContentStore>()));
        services.AddSingleton<IPermanentLinkMapper>(sp => new PermanentLinkMapper(sp.GetRequiredService<ContentStore>()));
        services.AddSingleton<IParentRestoreRepository>(sp => new ParentRestoreRepository(sp.GetRequiredService<ContentStore>()));
        services.AddSingleton<IContentNodeLoader>(sp => new ContentNodeLoader(sp.GetRequiredService<ContentStore>()));
        services.AddSingleton(sp => new ContentAssetHelper(sp.GetRequiredService<ContentStore>()));
        services.AddSingleton(sp => new AncestorReferencesLoader(sp.GetRequiredService<ContentStore>()));
        services.AddSingleton<ContentRootService>();
        services.AddSingleton<IStatusTransitionEvaluator, StatusTransitionEvaluator>();
        services.AddSingleton<IMediaFileValidator, MediaFileValidator>();
        services.AddSingleton<IUrlSegmentGenerator, UrlSegmentGenerator>();
        services.AddOptions<MediaFileOptions>();
    }
}
