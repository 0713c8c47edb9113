/*
 * Stand-in for the CMS framework: an approval definition stored on a content item.
 */
using EPiServer.Core;

namespace EPiServer.Approvals.ContentApprovals;

public class ContentApprovalDefinition : ApprovalDefinition
{
    public ContentReference ContentLink { get; set; }
}
