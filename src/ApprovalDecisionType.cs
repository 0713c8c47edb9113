/*
 * Two approval outcomes with explicit values 0 and 1.
 */
namespace Dalnonix.Cms.Service.V1.Content;

internal enum ApprovalDecisionType
{
    Approve = 0,
    Reject = 1,
}
