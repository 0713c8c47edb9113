/*
 * One error of a problem response or validation result: a message, the JSON path of the field it
 * concerns, an optional error code and the resource it is about.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

public class ErrorDetail
{
    public string? Detail { get; set; }

    public string? Field { get; set; }

    public string? Code { get; set; }

    public string? Resource { get; set; }
}
