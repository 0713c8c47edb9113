/*
 * Binds a multipart request into a MultipartMediaUpload of the content type captured by the
 * provider. The first section must be named content and hold JSON, which is deserialized with the
 * app's MVC JSON options; the second must be named file and carry a file name whose extension and
 * name pass the registered media file validator. Each failed check adds a model state error and
 * returns without setting a result, so binding is unsuccessful. On success the file is buffered,
 * rewound and wrapped by a reflection-built generic factory.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using EPiServer.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content
{
    /// <summary>
    /// Retrieves the <see cref="IMediaData"/> metadata and file data from <see cref="MultipartContent"/> requests.
    /// </summary>
    internal sealed class MultipartMediaUploadModelBinder : IModelBinder
    {
        /// <summary>
        /// Files up to 65536 bytes stay in memory while buffering; larger ones spill to a temporary
        /// file.
        /// </summary>
        private const int MemoryBufferThreshold = 65536;
        /// <summary>
        /// The T of MultipartMediaUpload&lt;T&gt;, used both as the JSON target type and to close
        /// the generic factory.
        /// </summary>
        private readonly Type _contentType;

        public MultipartMediaUploadModelBinder(Type contentType) {
            _contentType = contentType;
        }

        public async Task BindModelAsync(ModelBindingContext bindingContext) {
            var request = bindingContext.HttpContext.Request;

            // GetBoundary returns null for a missing or unparsable Content-Type or one without a
            // boundary, and the empty check also rejects an empty quoted boundary such as
            // boundary="".
            var boundary = GetBoundary(request.ContentType);
            if (string.IsNullOrEmpty(boundary)) {
                bindingContext.ModelState.AddModelError(string.Empty, "Missing multipart boundary.");
                return;
            }

            var reader = new MultipartReader(boundary, request.Body);
            var cancellationToken = bindingContext.HttpContext.RequestAborted;

            MultipartSection? section;
            try {
                section = await reader.ReadNextSectionAsync(cancellationToken);
            } catch (IOException e) when (e is not Microsoft.AspNetCore.Http.BadHttpRequestException) {
                // there was no suffix boundary. The body of the request was cut (a body above the
                // size limit is left to the server, which answers 413)
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, no sections found.");
                return;
            }

            if (section is null) {
                // there was no initial boundary. The whole request is one giant body.
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, no sections found.");
                return;
            }

            // A section without a Content-Disposition header fails TryParse and is rejected here.
            if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition!, out var dispositionHeader)) {
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, missing content disposition on first part.");
                return;
            }

            // Check first part has "name=content"
            if (dispositionHeader.Name != "content") {
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, first part must be 'content'.");
                return;
            }

            // Check ContentType is specifically "application/json"
            if (!MediaTypeHeaderValue.TryParse(section.ContentType, out var contentMediaType) ||
                !contentMediaType.MediaType.Equals("application/json", StringComparison.OrdinalIgnoreCase)) {
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, first part content type must be 'application/json'.");
                return;
            }

            // Using the MVC JSON options gives the metadata the same naming and converters as
            // ordinary JSON request bodies.
            var jsonOptions = bindingContext.HttpContext.RequestServices.GetRequiredService<IOptions<JsonOptions>>();

            // Parse JSON into concrete type via JsonSerializer.Deserialize(stream, type, options)
            object? content;
            try {
                // Only this section's body is read, and it ends at the next boundary, so the
                // reader can move on to the file section afterwards.
                content = await JsonSerializer.DeserializeAsync(section.Body, _contentType, jsonOptions.Value.JsonSerializerOptions, cancellationToken);
            } catch (JsonException ex) {
                // The error is keyed by the JSON path where reading failed, or an empty path when
                // none is known, after InvalidModelStateErrorProcessor adjusts the key and
                // message.
                bindingContext.ModelState.AddModelError(
                    InvalidModelStateErrorProcessor.NormalizeErrorKey(ex.Path ?? ""),
                    InvalidModelStateErrorProcessor.ReplaceConversionErrorMessages(ex.Message));
                return;
            }

            // A body holding the JSON literal null deserializes without error to null and is
            // rejected here.
            if (content is null) {
                bindingContext.ModelState.AddModelError(string.Empty, "Invalid content data.");
                return;
            }

            // Unlike the first read, an IOException from a cut-off body here is not caught and
            // propagates out of binding.
            section = await reader.ReadNextSectionAsync(cancellationToken);

            if (section is null) {
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, missing file section.");
                return;
            }

            if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition!, out var fileDisposition)) {
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, missing content disposition for file section.");
                return;
            }

            if (fileDisposition.Name != "file") {
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, second part must be 'file'.");
                return;
            }

            // Only the plain filename parameter is read; without it the segment has zero length,
            // so a name sent only as filename* is rejected.
            if (fileDisposition.FileName.Length == 0) {
                bindingContext.ModelState.AddModelError(string.Empty, "Problem in multi-part request, second part must have a `FileName`.");
                return;
            }


            // The extension keeps its leading dot, e.g. "logo.PNG" gives ".PNG", while "README"
            // and "archive." both give an empty string.
            var mediaFileExtension = Path.GetExtension(fileDisposition.FileName.ToString());
            if (mediaFileExtension.Length == 0) {
                bindingContext.ModelState.AddModelError(string.Empty, "File name is missing an extension.");
                return;
            }

            var fileValidator = bindingContext.HttpContext.RequestServices.GetRequiredService<IMediaFileValidator>();

            // Extension and name are checked before any file bytes are read, so a rejected upload
            // costs no buffering.
            if (!fileValidator.ValidateAllowedExtension(mediaFileExtension)) {
                bindingContext.ModelState.AddModelError(string.Empty, $"The file extension '{mediaFileExtension}' is not allowed.");
                return;
            }

            if (!fileValidator.ValidateAllowedFileName(fileDisposition.FileName.ToString())) {
                bindingContext.ModelState.AddModelError(string.Empty, $"The file name '{fileDisposition.FileName}' is not allowed.");
                return;
            }


            // Buffer the file complete to determine its length and content type
            var fileStream = new FileBufferingReadStream(section.Body, MemoryBufferThreshold);
            // Registering with the response disposes the buffer and any temporary file when the
            // request ends, since the action still needs the stream after binding.
            bindingContext.HttpContext.Response.RegisterForDispose(fileStream);
            // Draining copies the whole section into the buffer so the stream's length is known
            // before the action runs.
            await fileStream.DrainAsync(cancellationToken);
            fileStream.Position = 0; // rewind for reading

            // Create closed generic MultipartMediaUpload<T> where T == _contentType
            var upload = CreateUpload(_contentType, content, fileStream, fileDisposition.FileName.ToString());
            bindingContext.Result = ModelBindingResult.Success(upload);
        }

        private static object CreateUpload(Type contentType, object content, Stream fileStream, string fileName) {
            // T is known here only as a Type, so reflection closes CreateUploadGeneric over it;
            // content already has that type from deserialization, so the invoke's argument
            // conversion succeeds.
            var method = typeof(MultipartMediaUploadModelBinder).GetMethod(nameof(CreateUploadGeneric), BindingFlags.NonPublic | BindingFlags.Static)!;
            var generic = method.MakeGenericMethod(contentType);
            return generic.Invoke(null, [content, fileStream, fileName])!;
        }

        private static MultipartMediaUpload<T> CreateUploadGeneric<T>(T content, Stream fileStream, string fileName) where T : class {
            return new MultipartMediaUpload<T> {
                Content = content,
                MediaStream = fileStream,
                MediaName = fileName
            };
        }

        private static string? GetBoundary(string? contentType) {
            if (string.IsNullOrEmpty(contentType))
                return null;

            if (!MediaTypeHeaderValue.TryParse(contentType, out var mediaType))
                return null;

            // Surrounding double quotes are stripped, so boundary="abc" and boundary=abc both
            // yield abc, and a missing boundary yields a segment with no value.
            var boundarySegment = HeaderUtilities.RemoveQuotes(mediaType.Boundary);
            return boundarySegment.HasValue ? boundarySegment.Value : null;
        }
    }
}
