/*
 * Marks a controller as experimental: it is served under /_cms/v1/experimental/[controller]. The
 * feature flag names the setting that switches the API on.
 */
namespace Dalnonix.Cms.Service.V1;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
internal sealed class ExperimentalApiAttribute(string featureFlag) : Attribute
{
    public string FeatureFlag { get; } = featureFlag;
}
