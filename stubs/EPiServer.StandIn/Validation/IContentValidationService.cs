/*
 * Stand-in for the CMS framework: checks a content item before it is saved.
 */
using EPiServer.Core;

namespace EPiServer.Validation;

public interface IContentValidationService
{
    IEnumerable<ValidationError> Validate(IContent content, ContentSaveValidationContext context);
}
