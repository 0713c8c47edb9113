/*
 * Stand-in for the CMS framework: a validation rule on the range of each integer item of a list.
 */
namespace EPiServer.Validation;

public class ItemRangeNumberValidationSettings : IPropertyValidationSettings
{
    public int? Minimum { get; set; }

    public int? Maximum { get; set; }

    public DateTime? Saved { get; set; }
}
