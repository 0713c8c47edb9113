/*
 * Pairs a status with flags for required approval and comment, both false by default.
 */
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal record AllowedStatusTransition(VersionStatus Status, bool RequiresApproval = false, bool RequiresComment = false)
;
