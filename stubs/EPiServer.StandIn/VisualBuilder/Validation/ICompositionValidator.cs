/*
 * Stand-in for the CMS framework: checks the composition of an experience or section before it is
 * saved.
 */
using EPiServer.Core;
using EPiServer.Validation;

namespace EPiServer.VisualBuilder.Validation;

public interface ICompositionValidator
{
    IEnumerable<ValidationError> ValidateComposition(IContent content, ContentSaveValidationContext context);
}
