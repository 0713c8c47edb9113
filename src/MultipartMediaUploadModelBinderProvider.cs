/*
 * Supplies the multipart media binder for any parameter typed as MultipartMediaUpload<T>, passing
 * T so the binder knows which metadata type to deserialize; for every other type it returns null
 * so MVC tries the next provider.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;

namespace Dalnonix.Cms.Service.V1.Content
{
    /// <summary>
    /// Provides model binding for <see cref="MultipartMediaUpload{T}"/>.
    /// </summary>
    internal sealed class MultipartMediaUploadModelBinderProvider : IModelBinderProvider
    {
        public IModelBinder? GetBinder(ModelBinderProviderContext context) {
            var t = context.Metadata.ModelType;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MultipartMediaUpload<>)) {
                return new MultipartMediaUploadModelBinder(t.GetGenericArguments()[0]);
            }
            return default;
        }
    }
}
