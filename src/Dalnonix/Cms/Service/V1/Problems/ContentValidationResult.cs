/*
 * Body of the content validation endpoints: whether the content is valid and the errors found.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

public class ContentValidationResult
{
    public bool Valid { get; set; }

    public IList<ErrorDetail> Errors { get; set; } = [];
}
