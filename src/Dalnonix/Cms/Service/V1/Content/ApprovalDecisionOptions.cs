/*
 * Options of an approve or reject decision: an optional comment, limited to 255 characters, and
 * whether to force the decision.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content;

internal record ApprovalDecisionOptions
{
    [MaxLength(255, ErrorMessage =
        "The 'comment' field must be a string with a maximum length of 255 characters.")]
    public string? Comment { get; init; }

    public bool Force { get; init; }
}
