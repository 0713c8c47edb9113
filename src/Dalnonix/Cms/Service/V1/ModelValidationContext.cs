/*
 * Options for one model validation: the path prefixed to every error field, for models validated
 * inside a larger document.
 */
namespace Dalnonix.Cms.Service.V1;

internal sealed class ModelValidationContext
{
    public string MemberPrefix { get; set; } = "";
}
