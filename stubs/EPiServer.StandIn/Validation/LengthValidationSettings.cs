/*
 * Stand-in for the CMS framework: a validation rule on the length of a text, or the number of items of a list.
 */
namespace EPiServer.Validation;

public class LengthValidationSettings : IPropertyValidationSettings
{
    public int? Minimum { get; set; }

    public int? Maximum { get; set; }

    public DateTime? Saved { get; set; }
}
