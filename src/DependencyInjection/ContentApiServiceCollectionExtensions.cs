/*
 * Wires the content API into an isolated API host that has two containers. The API container gets
 * controllers, exception mappers, route constraints, multipart upload binding and a validator
 * decorator. It also borrows the content type facade instance from the host container. The host
 * container gets every facade, along with the mappers, loaders, manifest section handlers and
 * property converters they use, nearly all through TryAdd calls so that earlier registrations win.
 * Two private helpers add validation settings mappers and converters to enumerable service sets
 * without duplicating them.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Dalnonix.Cms.Service.V1.Content.AccessRights;
using Dalnonix.Cms.Service.V1.Content.Applications;
using Dalnonix.Cms.Service.V1.Content.ApprovalDefinitions;
using Dalnonix.Cms.Service.V1.Content.Blueprints;
using Dalnonix.Cms.Service.V1.Content.Changesets;
using Dalnonix.Cms.Service.V1.Content.ContentSources;
using Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;
using Dalnonix.Cms.Service.V1.Content.ContentTypes;
using Dalnonix.Cms.Service.V1.Content.DisplayTemplates;
using Dalnonix.Cms.Service.V1.Content.Locales;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;
using Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;
using Dalnonix.Cms.Service.V1.Content.Problems;
using Dalnonix.Cms.Service.V1.Content.PropertyFormats;
using Dalnonix.Cms.Service.V1.Content.PropertyGroups;
using Dalnonix.Cms.Service.V1.Documentation;
using Dalnonix.Cms.Service.V1.IsolatedApi;
using Dalnonix.Cms.Service.V1.ModelBinding.Validation;
using Dalnonix.Cms.Service.V1.Problems;
using EPiServer.Extensions.Internal;

namespace Dalnonix.Cms.Service.V1.Content.DependencyInjection;

/// <summary>
/// Only AddContentApi is reachable outside the class; the other methods are private helpers that it
/// reaches directly or through the builder callbacks.
/// </summary>
static class ContentApiServiceCollectionExtensions
{
    /// <summary>
    /// The lambdas are only handed to the builder here and run when the builder invokes them; the
    /// same builder is returned so further calls can chain.
    /// </summary>
    internal static IIsolatedApiHostBuilder AddContentApi(this IIsolatedApiHostBuilder builder)
    {
        builder
            .AddApiControllers<ContentController>()
            .ConfigureApiServices((ctx, s) =>
            {
                // ctx.HostApplicationServices is the host's provider, which AddContentApiServices
                // reads to take the host's IContentTypeFacade instance.
                s.AddContentApiServices(ctx.HostApplicationServices);
            })
            .ConfigureApiApplication(app =>
            {
                app.UseOpenApiDocumentation(typeof(ContentApiServiceCollectionExtensions).Assembly, "Dalnonix.Cms");
            })
            .ConfigureHostServices(s =>
            {
                // Facades live in the host container; the API side reaches IContentTypeFacade only
                // through the host's own instance.
                s.AddContentHostServices();
            });

        return builder;
    }

    static IServiceCollection AddContentApiServices(
        this IServiceCollection services,
        IServiceProvider hostServices)
    {
        services.AddExceptionMapper<AccessDeniedExceptionMapper>();
        services.AddExceptionMapper<InvalidContentBaseTypeExceptionMapper>();
        services.AddExceptionMapper<InvalidPropertyFormatExceptionMapper>();
        services.AddExceptionMapper<InvalidPropertyReferenceExceptionMapper>();
        services.AddExceptionMapper<InvalidPropertyGroupExceptionMapper>();
        services.AddExceptionMapper<InvalidPropertyIndexingTypeExceptionMapper>();
        services.AddExceptionMapper<InvalidContentTypeExceptionMapper>();

        // Resolves IContentTypeFacade from the host provider now and registers that same instance
        // in the API container, so both containers share one facade object. GetRequiredService
        // throws if the host lacks a registration, which AddContentHostServices supplies through
        // TryForward. An IContentTypeFacade already registered in the API container is kept.
        services.TryAddSingleton(hostServices.GetRequiredService<Service.V1.Content.ContentTypes.IContentTypeFacade>());

        // These keys become usable as inline constraints in route templates, such as
        // {key:contentKey}.
        services.Configure<RouteOptions>(o =>
        {
            // ConstraintMap is a dictionary, so Add throws if any of these keys is already mapped
            // when the options are built.
            o.ConstraintMap.Add("contentKey", typeof(ContentKeyRouteConstraint));
            o.ConstraintMap.Add("contentVersion", typeof(ContentVersionRouteConstraint));
            o.ConstraintMap.Add("locale", typeof(LocaleRouteConstraint));
        });

        services.Configure<MvcOptions>(o =>
        {
            // Index 0 puts this provider ahead of MVC's built-in providers; MVC takes the first
            // provider that returns a binder, so an appended provider could lose the parameter to
            // a built-in binder.
            o.ModelBinderProviders.Insert(0, new MultipartMediaUploadModelBinderProvider());
            o.Conventions.Add(new MultipartMediaUploadConvention());
        });

        // IObjectModelValidator is the service MVC calls to validate bound models; its
        // registration is handed to Intercept with ObjectValidatorDecorator.Instance.
        services.Intercept<IObjectModelValidator>(ObjectValidatorDecorator.Instance);

        return services;
    }

    /// <summary>
    /// Host-side services callable from the IsolatedApi for content operations.
    /// Includes both facade implementations and RW/loader services that the facades inject.
    /// </summary>
    static IServiceCollection AddContentHostServices(this IServiceCollection services)
    {
        // ContentType
        ArgumentNullException.ThrowIfNull(services);
        // TryAddSingleton adds nothing when the service type is already registered, so a facade or
        // mapper registered before this method runs is kept instead of the default listed here.
        // Every type added directly in this method is a singleton.
        services.TryAddSingleton<DefaultContentTypeFacade>();
        // IContentTypeFacade is forwarded to the concrete registration above instead of getting
        // its own implementation mapping; the API container's GetRequiredService call depends on
        // it.
        services.TryForward<DefaultContentTypeFacade, IContentTypeFacade>();

        // AccessRight
        services.TryAddSingleton<IAccessRightsFacade, DefaultAccessRightsFacade>();

        // ApprovalDefinition
        services.TryAddSingleton<ApprovalDefinitionMapper>();
        services.TryAddSingleton<IApprovalDefinitionsFacade, DefaultApprovalDefinitionsFacade>();

        // PropertyGroup
        services.TryAddSingleton<IPropertyGroupFacade, DefaultPropertyGroupFacade>();

        // PropertyFormat
        services.TryAddSingleton<IPropertyFormatFacade, DefaultPropertyFormatFacade>();

        // Content
        services.TryAddSingleton<IContentFacade, DefaultContentFacade>();

        // Changeset
        services.TryAddSingleton<IChangesetFacade, DefaultChangesetFacade>();
        services.TryAddSingleton<IChangesetItemFacade, DefaultChangesetItemFacade>();

        // Display Template
        services.TryAddSingleton<IDisplayTemplateFacade, DefaultDisplayTemplateFacade>();

        // Content Source
        services.TryAddSingleton<IContentSourceFacade, DefaultContentSourceFacade>();

        // Content Type Binding
        services.TryAddSingleton<IContentTypeBindingFacade, DefaultContentTypeBindingFacade>();

        // Blueprint
        services.TryAddSingleton<IBlueprintFacade, DefaultBlueprintFacade>();

        // Locale
        services.TryAddSingleton<ILocalesFacade, DefaultLocalesFacade>();

        // Application
        services.TryAddSingleton<IApplicationFacade, DefaultApplicationFacade>();

        // Manifest
        services.TryAddSingleton<IManifestFacade, DefaultManifestFacade>();

        // Content-lifecycle services
        services.TryAddSingleton<UpdateStatusTransitionEvaluator>();

        // Model mapper
        services.TryAddSingleton<BlueprintMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentTypeMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentBaseTypeMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentTypePropertyMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentVersionMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentNodeMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentReferenceMapper>();

        // Model Mapping
        services.TryAddSingleton<PropertyGroupMapper>();

        // Model Mapping
        services.TryAddSingleton<ValidationSettingsMapper>();

        // Content Loaders
        services.TryAddSingleton<EPiContentLoader>();

        // Content Type Loaders
        services.TryAddSingleton<EPiContentTypeLoader>();

        // Content Node Loaders
        services.TryAddSingleton<EPiContentNodeLoader>();

        // Model Mapping
        services.TryAddSingleton<SettingsMapper>();

        // Model Mapping
        services.TryAddSingleton<PropertyDataMapper>();

        // Model Mapping
        services.TryAddSingleton<DisplayTemplateMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentSourceMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentTypeBindingMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentBindingMapper>();

        // Model Mapping
        services.TryAddSingleton<CompositionMapper>();

        // Model Mapping
        services.TryAddSingleton<JsonPropertyMapper>();

        // Model Mapping
        services.TryAddSingleton<AccessControlListMapper>();

        // Model Mapping
        services.TryAddSingleton<ContentLinkMapper>();

        // Model Mapping
        services.TryAddSingleton<LocaleMapper>();

        // Model Mapping
        services.TryAddSingleton<ApplicationMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<AllowedTypesValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<DateTimePropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<DateTimeListPropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<FloatPropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<FloatListPropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<IntegerPropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<IntegerListPropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<StringPropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<StringListPropertyValidationSettingsMapper>();

        // Model Mapping
        services.TryAddPropertyValidationSettingsMapper<ArrayPropertyValidationSettingsMapper>();

        // Manifest section handlers
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IManifestSectionHandler, LocaleManifestSectionHandler>());
        // TryAddEnumerable skips only an identical service and implementation pair, so each
        // handler appears once in IEnumerable<IManifestSectionHandler>.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IManifestSectionHandler, PropertyGroupManifestSectionHandler>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IManifestSectionHandler, ContentTypeManifestSectionHandler>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IManifestSectionHandler, DisplayTemplateManifestSectionHandler>());

        // Converters
        services.TryAddConverterConcreteAndEnumerable<ContentAreaItemConverter>();
        // Each of these goes through the helper at the end of the class, which skips a converter
        // whose concrete type is already registered.
        services.TryAddConverterConcreteAndEnumerable<ContentReferenceConverter>();
        services.TryAddConverterConcreteAndEnumerable<JsonStringConverter>();
        services.TryAddConverterConcreteAndEnumerable<JsonListConverter>();
        services.TryAddConverterConcreteAndEnumerable<LinkCollectionConverter>();
        services.TryAddConverterConcreteAndEnumerable<LinkItemConverter>();
        services.TryAddConverterConcreteAndEnumerable<CollectionListConverter>();
        // BlockConverter is registered by TryAddSingleton and joined to the IPropertyConverter set
        // by TryForwardEnumerable as two independent calls, whereas the helper skips both steps
        // together when the concrete type already exists.
        services.TryAddSingleton<BlockConverter>();
        services.TryForwardEnumerable<BlockConverter, IPropertyConverter>();
        // These converters join only the IPropertyConverter set and get no registration under
        // their own concrete types here.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, BooleanConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, CategoryConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, MultipleValueConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, ContentAreaConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, DateTimeConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, FloatConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, GuidConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, LongStringConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, NumberConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, PageTypeConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, StringConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, UrlConverter>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, XhtmlStringConverter>());
        // Added after the ServiceDescriptor entries above it, so it follows them when
        // IEnumerable<IPropertyConverter> is resolved in registration order.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IPropertyConverter, DefaultPropertyConverter>());
        services.TryAddSingleton<PropertyConverterResolver>();

        return services;
    }

    /// <summary>
    /// All validation settings mappers share the base class as their service type, so consumers
    /// receive them together as IEnumerable&lt;PropertyValidationSettingsMapper&gt;. Calling this
    /// twice with the same T adds it once. None becomes resolvable by its own concrete type through
    /// this registration.
    /// </summary>
    static void TryAddPropertyValidationSettingsMapper<T>(this IServiceCollection services)
        where T : PropertyValidationSettingsMapper
    {
        services.TryAddEnumerable(ServiceDescriptor.Singleton<PropertyValidationSettingsMapper, T>());
    }

    static void TryAddConverterConcreteAndEnumerable<TConverter>(this IServiceCollection services)
        where TConverter : class, IPropertyConverter
    {
        // The check looks only at the concrete type. When TConverter is already registered, both
        // steps are skipped, so a TConverter registered elsewhere without a forward never joins
        // the IPropertyConverter set. Any scans the whole collection on every call.
        if (!services.Any(s => s.ServiceType == typeof(TConverter)))
        {
            // Plain AddSingleton is used because the check above has already ruled out an existing
            // TConverter registration.
            services.AddSingleton<TConverter>();
            // Placed after AddSingleton because it links IPropertyConverter to the TConverter
            // registration made just above.
            services.Forward<TConverter, IPropertyConverter>();
        }
    }
}
