/*
 * Marks an action whose resource can be the target of conditional requests (If-Match,
 * If-Unmodified-Since). It only documents the action; the checks run in the command contexts.
 */
namespace Dalnonix.Cms.Service.V1.Headers;

[AttributeUsage(AttributeTargets.Method)]
internal sealed class PreconditionHeaderSupportAttribute : Attribute
{
}
