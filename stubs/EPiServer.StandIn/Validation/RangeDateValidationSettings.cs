/*
 * Stand-in for the CMS framework: a validation rule on the range of a date value (UTC).
 */
namespace EPiServer.Validation;

public class RangeDateValidationSettings : IPropertyValidationSettings
{
    public DateTime? Minimum { get; set; }

    public DateTime? Maximum { get; set; }

    public DateTime? Saved { get; set; }
}
