/*
 * Implements creating, reading, updating, deleting and listing applications on top of
 * IApplicationRepository, mapping between the public Application model and the internal one with
 * ApplicationMapper. Commands follow a fixed order: conflict or existence lookup, precondition
 * check, validation, mapping, saving, then the default flag and asset settings, and finally a
 * read-back when a representation is requested. Any stage may add problems to the command context,
 * and the next stage runs only when none were added. Repository validation errors are rewritten
 * into model errors that carry public property names.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using EPiServer.Applications;
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using Dalnonix.Cms.Service.V1.Models;
using Dalnonix.Cms.Service.V1.Problems;
using Application = Dalnonix.Cms.Contracts.V1.Content.Application;

namespace Dalnonix.Cms.Service.V1.Content.Applications;

internal sealed partial class DefaultApplicationFacade : IApplicationFacade, IStandardCrudFacade<Application>
{
    private readonly IApplicationRepository _repository;
    private readonly ApplicationMapper _mapper;

    public DefaultApplicationFacade(IApplicationRepository repository, ApplicationMapper mapper)
    {
        _repository = repository;
        _mapper = mapper;
    }

    private const int KeyMaxLength = 255;

    /// <summary>
    /// Matches internal preview-format property names. For example, 'PreviewUrlFormats.Edit-1'
    /// captures 'Edit-1', while 'PreviewUrlFormats.a.b' does not match, because dots are not
    /// allowed in the captured part.
    /// </summary>
    [GeneratedRegex(@"^PreviewUrlFormats\.([-A-Za-z0-9]+)\z", RegexOptions.Compiled)]
    internal static partial Regex PreviewKeyPattern();

    #region ICrudFacade

    public async Task<Application?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        // A null key throws. An empty key, or one of 256 characters or more, returns null without
        // calling the repository.
        ArgumentNullException.ThrowIfNull(key);

        // Our application keys may not be more than 255 chars.
        if (key.Length is 0 or > KeyMaxLength)
            return null;

        var application = await _repository.GetAsync(key, cancellationToken);
        return application is null ? null : _mapper.MapToPublic(application);
    }

    public async Task<IPagedEnumerable<Application>> ListAsync(ListOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        options.ThrowIfNullOrInvalid();
        // All applications are loaded and mapped, and the requested page is then taken from the
        // mapped sequence.
        var apps = (await _repository.ListAsync(cancellationToken)).Select(_mapper.MapToPublic);
        return apps.SlicePage(options);
    }

    public async Task CreateAsync(CreateCommandContext<Application> context, CancellationToken cancellationToken = default)
    {
        // The key is captured before a generated one is filled in. When the client sent no key,
        // the duplicate check below is skipped and the generated key is used for the read-back.
        var key = context.Input.Key;
        if (string.IsNullOrEmpty(key))
        {
            context.Input.Key = ResourceKey.New();
        }

        if (!context.ValidateModel())
            return;

        if (!string.IsNullOrEmpty(key))
        {
            if (await _repository.GetAsync(key, cancellationToken) is not null)
            {
                context.ConflictingResource($"An application with the key '{key}' already exists.");
                return;
            }
        }

        // Create passes no existing internal application, whereas PatchAsync passes the one it
        // loaded from the repository.
        var internalApp = _mapper.MapToInternal(context, context.Input, null);

        if (context.HasProblems)
            return;

        // SaveInternal reports repository validation failures as problems instead of throwing,
        // which is why HasProblems is checked again afterwards.
        await SaveInternal(internalApp, context, cancellationToken);

        if (context.HasProblems)
            return;

        await HandleSpecialPropertiesAsync(internalApp, context.Input, cancellationToken: cancellationToken);

        if (context.ReturnRepresentation)
            context.Result = await GetAsync(context.Input.Key, cancellationToken);
    }

    public async Task PatchAsync(PatchCommandContext<Application> context, CancellationToken cancellationToken = default)
    {
        // The public form of the current application becomes Existing, which CheckPrecondition,
        // ApplyPatch and the extended validation read. A missing key, or one that is too long,
        // ends as NotFound.
        context.Existing = await GetAsync(context.Key, cancellationToken);

        if (context.Existing is null)
        {
            context.NotFound();
            return;
        }

        if (!context.CheckPrecondition())
            return;

        context.ApplyPatch();

        if (!context.ValidateModel())
            return;

        // The internal application is fetched separately and handed to the mapper together with
        // the patched public model.
        var internalApp = await _repository.GetAsync(context.Key, cancellationToken);
        var application = _mapper.MapToInternal(context, context.Patched!, internalApp);

        if (context.HasProblems)
            return;

        await SaveInternal(application, context, cancellationToken);

        if (context.HasProblems)
            return;

        await HandleSpecialPropertiesAsync(application, context.Patched!, context.Existing, cancellationToken);

        if (context.ReturnRepresentation)
            context.Result = await GetAsync(context.Key, cancellationToken);
    }

    public async Task DeleteAsync(DeleteCommandContext<Application> context, CancellationToken cancellationToken = default)
    {
        // Result holds the application as it was before removal, so the response can return what
        // was deleted.
        context.Result = await GetAsync(context.Key, cancellationToken);

        if (context.Result is null)
        {
            context.NotFound();
            return;
        }

        if (!context.CheckPrecondition())
            return;

        await _repository.DeleteAsync(context.Key, cancellationToken);
    }

    #endregion

    #region Extended validation

    public void ExtendedPatchValidation(PatchCommandContext<Application> context)
    {
        // Not supported so we can't migrate existing applications etc.
        if (context.Existing?.Type != context.Patched?.Type)
            context.AddNotModifiableError(nameof(Application.Type).ToJsonPropertyNameFirstCharLowerCase());

        // Source is compared without regard to case, so changing 'Site' to 'site' passes, while
        // any other change is a read-only error. A change of Type gives a not-modifiable error
        // instead.
        if (!string.Equals(context.Existing?.Source, context.Patched?.Source, StringComparison.OrdinalIgnoreCase))
            context.AddReadOnlyError(nameof(Application.Source).ToJsonPropertyNameFirstCharLowerCase());

        if (!Equals(context.Existing?.AssetsRoot, context.Patched?.AssetsRoot))
            context.AddReadOnlyError(nameof(Application.AssetsRoot).ToJsonPropertyNameFirstCharLowerCase());
    }

    #endregion

    #region Save and special properties

    private async Task SaveInternal(EPiServer.Applications.Application app, OperationContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            // This method will update the existing application with the new values if the application already exists.
            // If not the input arg may be modified if it is Resourceable.
            await _repository.SaveAsync(app, cancellationToken);
        }
        catch (ValidationException ex)
        {
            // Every validation error is kept, and preview-format keys are renamed to their public
            // form. The method then returns normally, and callers find the errors through
            // HasProblems.
            foreach (var error in ex.ExtractValidationErrors())
            {
                var match = PreviewKeyPattern().Match(error.PropertyName);
                var propertyName = match.Success
                    ? "previewUrlFormats." + _mapper.MapUrlFormatKeyToPublic(match.Groups[1].Value)
                    : error.PropertyName;

                context.AddModelError(error.ErrorMessage, propertyName);
            }

            return;
        }
    }

    private async Task HandleSpecialPropertiesAsync(EPiServer.Applications.Application internalApp, Application publicApp, Application? existing = null, CancellationToken cancellationToken = default)
    {
        // IsDefault may change at any time if we import a different default.
        // If there's not yet an existing app we need to make it default.
        if (publicApp.IsDefault && (existing is null || !existing.IsDefault))
        {
            if (internalApp is IRoutableApplication routable)
                await _repository.MakeDefaultAsync(routable, makeDefault: true, cancellationToken);
        }
        else if (!publicApp.IsDefault && existing is not null && existing.IsDefault)
        {
            if (internalApp is IRoutableApplication routable)
                await _repository.MakeDefaultAsync(routable, makeDefault: false, cancellationToken);
        }

        // With no existing app, the previous state counts as false. A create therefore enables
        // assets only when asked and never makes a disable call.
        var wasUsingAssets = existing?.UseApplicationSpecificAssets ?? false;
        if (publicApp.UseApplicationSpecificAssets != wasUsingAssets)
        {
            if (internalApp is IResourceableApplication resourceable)
                await _repository.EnableAssetsAsync(resourceable, publicApp.UseApplicationSpecificAssets, cancellationToken);
        }
    }

    #endregion
}
