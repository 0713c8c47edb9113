/*
 * Stand-in for the CMS framework: on a list property, the pattern every item must match.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ItemRegularExpressionAttribute(string pattern) : ValidationAttribute
{
    public string Pattern { get; } = pattern;

    public override bool IsValid(object? value)
    {
        var expression = new RegularExpressionAttribute(Pattern);
        return value is not IEnumerable items || value is string || items.Cast<object?>().All(expression.IsValid);
    }
}
