/*
 * Marks an action whose successful response carries a Content-Location header. It only documents
 * the action; the header is written by the result.
 */
namespace Dalnonix.Cms.Service.V1.Headers;

[AttributeUsage(AttributeTargets.Method)]
internal sealed class ProducesContentLocationAttribute : Attribute
{
}
