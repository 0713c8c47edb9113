/*
 * Adds the form-binding-disabling filter to every action with a MultipartMediaUpload<T> parameter,
 * so the raw multipart body is left for the custom binder.
 */
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Dalnonix.Cms.Service.V1.Content
{
    internal sealed class MultipartMediaUploadConvention : IActionModelConvention
    {
        public void Apply(ActionModel action) {
            if (action.Parameters.Any(p => p.ParameterType.IsGenericType &&
                p.ParameterType.GetGenericTypeDefinition() == typeof(MultipartMediaUpload<>))) {
                action.Filters.Add(new DisableFormValueBindingFilter());
            }
        }
    }
}
