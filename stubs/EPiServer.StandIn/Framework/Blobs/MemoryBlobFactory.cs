/*
 * Stand-in for the CMS framework: keeps blob data in memory by blob ID. Writing a blob stores a
 * copy of the stream's bytes; reading gives a fresh stream over them.
 */
using System.Collections.Concurrent;

namespace EPiServer.Framework.Blobs;

public sealed class MemoryBlobFactory : IBlobFactory
{
    private readonly ConcurrentDictionary<Uri, byte[]> _data = new();

    public Blob GetBlob(Uri id) => new MemoryBlob(id, _data);

    private sealed class MemoryBlob : Blob
    {
        private readonly ConcurrentDictionary<Uri, byte[]> _data;

        public MemoryBlob(Uri id, ConcurrentDictionary<Uri, byte[]> data)
            : base(id)
        {
            _data = data;
        }

        public override Task<bool> ExistsAsync(CancellationToken cancellationToken) => Task.FromResult(_data.ContainsKey(ID));

        public override async Task WriteAsync(Stream stream, CancellationToken cancellationToken)
        {
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer, cancellationToken);
            _data[ID] = buffer.ToArray();
        }

        public override Task<Stream> OpenReadAsync(CancellationToken cancellationToken) =>
            _data.TryGetValue(ID, out var bytes)
                ? Task.FromResult<Stream>(new MemoryStream(bytes, writable: false))
                : throw new BlobNotFoundException(ID);
    }
}
