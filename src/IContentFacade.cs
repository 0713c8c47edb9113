/*
 * Contract for operations on content items: listing items, assets and paths, reading nodes,
 * copying, creating, validating, patching, deleting and undeleting. It also covers version
 * operations, locale removal, media download, previews, status updates and approval decisions.
 * Most methods return a bare Task and work through a context object, which carries results and
 * errors. Only GetNodeAsync and GetVersionAsync return a model directly.
 * IMediaUploadCommandContext exposes an upload's stream and file name.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Manifests;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalnonix.Cms.Service.V1.Content;

internal interface IContentFacade
{
    Task ListItemsAsync(ContentListQueryContext context, CancellationToken cancellationToken = default);
    Task ListAssetsAsync(ContentListQueryContext context, CancellationToken cancellationToken = default);
    Task ListPathAsync(ContentListQueryContext context, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the node itself rather than going through a context; accept is a flag set asking for
    /// extra data and defaults to None.
    /// </summary>
    Task<ContentNode> GetNodeAsync(string key, AcceptResource accept = AcceptResource.None, CancellationToken cancellationToken = default);
    Task CopyAsync(ContentCopyCommandContext context, CancellationToken cancellationToken = default);
    Task CreateAsync(ContentCreateCommandContext context, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes its own context type, separate from CreateAsync's.
    /// </summary>
    Task ValidateCreateAsync(ContentValidateCommandContext context, CancellationToken cancellationToken = default);
    Task PatchNodeAsync(ContentPatchCommandContext context, CancellationToken cancellationToken = default);
    Task DeleteAsync(ContentDeleteCommandContext context, CancellationToken cancellationToken = default);
    Task UndeleteAsync(ContentUndeleteCommandContext context, CancellationToken cancellationToken = default);
    Task ListVersionsAsync(ContentVersionListQueryContext context, CancellationToken cancellationToken = default);
    /// <summary>
    /// A version is addressed by the item key plus a version string.
    /// </summary>
    Task<ContentVersion> GetVersionAsync(string key, string version, CancellationToken cancellationToken = default);
    Task CreateVersionAsync(ContentVersionCreateCommandContext context, CancellationToken cancellationToken = default);
    Task ValidateVersionAsync(ContentVersionValidateCommandContext context, CancellationToken cancellationToken = default);
    Task PatchVersionAsync(ContentVersionPatchCommandContext context, CancellationToken cancellationToken = default);
    Task DeleteVersionAsync(ContentVersionDeleteCommandContext context, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes a single locale of an item, through a context of its own.
    /// </summary>
    Task DeleteLocaleAsync(ContentLocaleDeleteCommandContext context, CancellationToken cancellationToken = default);
    Task GetMediaAsync(MediaDownloadContext context, CancellationToken cancellationToken = default);
    Task GetPreviewsAsync(ContentPreviewQueryContext context, CancellationToken cancellationToken = default);
    Task UpdateStatusAsync(ContentUpdateStatusCommandContext context, CancellationToken cancellationToken = default);
    Task ApprovalDecisionAsync(ContentApprovalDecisionCommandContext context, CancellationToken cancellationToken = default);
}

internal interface IMediaUploadCommandContext
{
    Stream MediaStream { get; }
    string MediaName { get; }
}
