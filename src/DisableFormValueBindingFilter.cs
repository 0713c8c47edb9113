/*
 * Before model binding, removes the form, form file and jQuery form value provider factories for
 * the current request, so MVC does not read the multipart body as a form and the custom binder can
 * still read the raw stream.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.WebUtilities;

namespace Dalnonix.Cms.Service.V1.Content
{
    /// <summary>
    /// Removes the default behaviors of form value model binders to get the raw request body.
    /// </summary>
    internal sealed class DisableFormValueBindingFilter : IResourceFilter
    {
        public void OnResourceExecuting(ResourceExecutingContext context) {
            var factories = context.ValueProviderFactories;
            factories.RemoveType<FormValueProviderFactory>();
            factories.RemoveType<FormFileValueProviderFactory>();
            factories.RemoveType<JQueryFormValueProviderFactory>();
        }

        public void OnResourceExecuted(ResourceExecutedContext context) {
            // nothing to do
        }
    }
}
