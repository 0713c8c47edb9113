/*
 * Stand-in for the CMS framework: a validation rule on the range of a floating point value.
 */
namespace EPiServer.Validation;

public class RangeFloatNumberValidationSettings : IPropertyValidationSettings
{
    public double? Minimum { get; set; }

    public double? Maximum { get; set; }

    public DateTime? Saved { get; set; }
}
