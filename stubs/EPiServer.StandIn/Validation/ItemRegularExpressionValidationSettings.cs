/*
 * Stand-in for the CMS framework: a validation rule on a pattern each text item of a list must match.
 */
using System.Text.RegularExpressions;

namespace EPiServer.Validation;

public class ItemRegularExpressionValidationSettings : IPropertyValidationSettings
{
    public string? Pattern { get; set; }

    public RegexOptions Options { get; set; }

    public DateTime? Saved { get; set; }
}
