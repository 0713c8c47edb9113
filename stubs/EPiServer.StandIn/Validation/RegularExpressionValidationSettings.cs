/*
 * Stand-in for the CMS framework: a validation rule on a pattern a text value must match.
 */
using System.Text.RegularExpressions;

namespace EPiServer.Validation;

public class RegularExpressionValidationSettings : IPropertyValidationSettings
{
    public string? Pattern { get; set; }

    public RegexOptions Options { get; set; }

    public DateTime? Saved { get; set; }
}
