/*
 * Stand-in for the CMS framework: a validation rule on the content types a content reference or
 * content area may hold, as type or base names and as content type GUIDs.
 */
namespace EPiServer.Validation;

public class AllowedTypesValidationSettings : IPropertyValidationSettings
{
    public IEnumerable<string> AllowedTypes { get; set; } = [];

    public IEnumerable<string> RestrictedTypes { get; set; } = [];

    public ICollection<Guid> AllowedContentTypeGuids { get; } = new List<Guid>();

    public ICollection<Guid> RestrictedContentTypeGuids { get; } = new List<Guid>();

    public DateTime? Saved { get; set; }
}
