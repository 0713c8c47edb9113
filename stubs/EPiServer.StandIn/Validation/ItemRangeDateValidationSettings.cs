/*
 * Stand-in for the CMS framework: a validation rule on the range of each date item of a list (UTC).
 */
namespace EPiServer.Validation;

public class ItemRangeDateValidationSettings : IPropertyValidationSettings
{
    public DateTime? Minimum { get; set; }

    public DateTime? Maximum { get; set; }

    public DateTime? Saved { get; set; }
}
