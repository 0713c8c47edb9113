/*
 * Treats a composition node as styled when it has a non-empty display template key or at least one
 * display setting.
 */
using EPiServer.VisualBuilder.Compositions;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal static class CompositionNodeExtensions
{
    public static bool IsStyled(this CompositionNode node) =>
        !string.IsNullOrEmpty(node.DisplayTemplateKey) ||
        (node.DisplaySettings is not null && node.DisplaySettings.Count > 0);
}
