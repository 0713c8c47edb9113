/*
 * Carries the per-request settings for mapping one public ContentVersion onto an IContent, which
 * is reached through the base context's Public and Internal. These settings are the target content
 * type, container, owner, validation skipping and the patch and system-container flags.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class ContentVersionMappingContext : MappingContext<ContentVersion, IContent>
{
    public ContentVersionMappingContext(OperationContext outerContext, string member = "") : base(outerContext, member)
    {
    }

    /// <summary>
    /// ContentVersionMapper gives this value precedence over the payload's own content type when it
    /// parses the property JSON.
    /// </summary>
    public required string ContentType { get; init; }

    public string Container { get; init; }

    public string Owner { get; init; }

    public SkipValidation SkipValidation { get; init; }

    /// <summary>
    /// True if the output of the mapping should be compared to exiting existing and only changes applied.
    /// Saving properties is only allowed for BlockData.
    /// </summary>
    public bool Patch { get; init; }

    public bool AllowSystemContainer { get; init; }
}
