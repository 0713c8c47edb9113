/*
 * An action in an approval sequence, used to say which actions require a comment.
 */
using System.Text.Json.Serialization;

namespace Dalnonix.Cms.Contracts.V1.Content;

[JsonConverter(typeof(CamelCaseEnumConverter<ApprovalAction>))]
public enum ApprovalAction
{
    Start,
    Approve,
    Reject,
}
