/*
 * Stand-in for the CMS framework: reads and writes the composition tree of experiences and
 * sections.
 */
using EPiServer.Core;
using EPiServer.VisualBuilder.Compositions;

namespace EPiServer.VisualBuilder;

public interface ICompositionMapper
{
    /// <summary>
    /// The experience's tree, rooted in a <see cref="Composition"/>.
    /// </summary>
    CompositionNode? ToComposition(ExperienceData experience, bool includeUnpublished);

    /// <summary>
    /// The section's tree, rooted in a <see cref="SectionNode"/>.
    /// </summary>
    CompositionNode? ToSectionComposition(SectionData section, bool includeUnpublished);

    void Populate(ExperienceData experience, Composition composition);

    void PopulateSection(SectionData section, SectionNode node);
}
