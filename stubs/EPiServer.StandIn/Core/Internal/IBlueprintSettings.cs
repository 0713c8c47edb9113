/*
 * Stand-in for the CMS framework: content that can be a blueprint (a template item kept under the
 * blueprints root).
 */
namespace EPiServer.Core.Internal;

public interface IBlueprintSettings
{
    bool IsBlueprint { get; }
}
