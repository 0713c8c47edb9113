/*
 * Options for marking content ready, with an optional comment that validation limits to 255
 * characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content;

internal record ReadyContentOptions
{
    [MaxLength(255, ErrorMessage =
        "The 'comment' field must be a string with a maximum length of 255 characters.")]
    public string? Comment { get; init; }
}
