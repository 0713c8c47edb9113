/*
 * Pairs the deserialized metadata of a media upload with its file stream and file name, and
 * disposing the upload disposes that stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content
{
    /// <summary>
    /// Dalnonix media upload model for .NET
    /// </summary>
    internal sealed class MultipartMediaUpload<T> : IAsyncDisposable
        where T : class
    {
        /// <summary>
        /// The media content.
        /// </summary>
        public required T Content { get; init; }

        /// <summary>
        /// Bytes for the media file.
        /// </summary>
        public required Stream MediaStream { get; init; }

        /// <summary>
        /// Name of the media file.
        /// </summary>
        public required string MediaName { get; init; }

        /// <summary>
        /// Dispose of the media stream.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            // The null-conditional lets disposal complete even when no stream was set.
            return MediaStream?.DisposeAsync() ?? ValueTask.CompletedTask;
        }
    }
}
