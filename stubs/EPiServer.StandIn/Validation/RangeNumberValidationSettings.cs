/*
 * Stand-in for the CMS framework: a validation rule on the range of an integer value.
 */
namespace EPiServer.Validation;

public class RangeNumberValidationSettings : IPropertyValidationSettings
{
    public int? Minimum { get; set; }

    public int? Maximum { get; set; }

    public DateTime? Saved { get; set; }
}
