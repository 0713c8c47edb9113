/*
 * The operations every standard resource facade offers to StandardCrudController: get one
 * resource by key, and create, patch and delete through command contexts that carry the outcome.
 */
namespace Dalnonix.Cms.Service.V1.Models;

internal interface IStandardCrudFacade<T>
    where T : class
{
    /// <summary>
    /// The resource with the key, or null when there is none.
    /// </summary>
    Task<T?> GetAsync(string key, CancellationToken cancellationToken = default);

    Task CreateAsync(CreateCommandContext<T> context, CancellationToken cancellationToken = default);

    Task PatchAsync(PatchCommandContext<T> context, CancellationToken cancellationToken = default);

    Task DeleteAsync(DeleteCommandContext<T> context, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks of a patch beyond the model's annotations, run after the patched model validated;
    /// by default there are none.
    /// </summary>
    void ExtendedPatchValidation(PatchCommandContext<T> context)
    {
    }
}
