/*
 * Marks an action that takes part in change tracking through the Change-Tracking-Id,
 * Transaction-Id and Customer-Transaction-Id headers. It only documents the action.
 */
namespace Dalnonix.Cms.Service.V1.Headers;

[AttributeUsage(AttributeTargets.Method)]
internal sealed class ResponseChangeTrackingHeaderSupportAttribute : Attribute
{
}
