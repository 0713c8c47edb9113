/*
 * Stand-in for the CMS framework: a validation rule on the range of each floating point item of a list.
 */
namespace EPiServer.Validation;

public class ItemRangeFloatNumberValidationSettings : IPropertyValidationSettings
{
    public double? Minimum { get; set; }

    public double? Maximum { get; set; }

    public DateTime? Saved { get; set; }
}
