/*
 * Stand-in for the CMS framework: checks the display settings of every node of an experience's or
 * section's composition. A node's display template must exist, and each of its display settings
 * must be one the template defines, with a value among the setting's choices when it has any.
 * Errors name the node by its path, such as "Composition.Nodes[0].DisplayTemplateKey".
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Validation;
using EPiServer.VisualBuilder.Compositions;

namespace EPiServer.VisualBuilder.Validation;

public sealed class CompositionValidator : ICompositionValidator
{
    private readonly ICompositionMapper _compositionMapper;
    private readonly IDisplayTemplateRepository _displayTemplateRepository;

    public CompositionValidator(ICompositionMapper compositionMapper, IDisplayTemplateRepository displayTemplateRepository)
    {
        _compositionMapper = compositionMapper;
        _displayTemplateRepository = displayTemplateRepository;
    }

    public IEnumerable<ValidationError> ValidateComposition(IContent content, ContentSaveValidationContext context)
    {
        var root = content switch
        {
            ExperienceData experience => _compositionMapper.ToComposition(experience, false),
            SectionData section => _compositionMapper.ToSectionComposition(section, false),
            _ => null,
        };

        var errors = new List<ValidationError>();
        if (root is not null)
            Validate(root, "Composition", errors);
        return errors;
    }

    private void Validate(CompositionNode node, string path, List<ValidationError> errors)
    {
        if (!string.IsNullOrEmpty(node.DisplayTemplateKey))
        {
            var template = _displayTemplateRepository.Load(node.DisplayTemplateKey);
            if (template is null)
            {
                errors.Add(Error($"{path}.DisplayTemplateKey", $"The display template '{node.DisplayTemplateKey}' does not exist."));
            }
            else
            {
                foreach (var (key, value) in node.DisplaySettings ?? new Dictionary<string, string>())
                {
                    var setting = template.Settings.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.OrdinalIgnoreCase));
                    if (setting is null)
                        errors.Add(Error($"{path}.DisplaySettings.{key}", $"The display setting '{key}' is not defined by the display template '{template.Key}'."));
                    else if (setting.Choices.Count > 0 && !setting.Choices.Any(c => string.Equals(c.Key, value, StringComparison.OrdinalIgnoreCase)))
                        errors.Add(Error($"{path}.DisplaySettings.{key}", $"The value '{value}' is not a choice of the display setting '{key}'."));
                }
            }
        }

        if (node is StructureNode structure)
        {
            for (int i = 0; i < structure.Nodes.Count; i++)
                Validate(structure.Nodes[i], $"{path}.Nodes[{i}]", errors);
        }
    }

    private static ValidationError Error(string propertyName, string message) => new()
    {
        PropertyName = propertyName,
        ErrorMessage = message,
    };
}
