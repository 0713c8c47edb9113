/*
 * A reviewer of an approval step, optionally limited to some locales (null means all locales).
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class ApprovalDefinitionReviewer
{
    public string Name { get; set; }

    public SecurityIdentityType Type { get; set; }

    public List<string>? Locales { get; set; }
}
