/*
 * Stand-in for the CMS framework: on a list property, the length every text item must have.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ItemStringLengthAttribute(int maximumLength) : ValidationAttribute
{
    public int MaximumLength { get; } = maximumLength;

    public int MinimumLength { get; set; }

    public override bool IsValid(object? value)
    {
        var length = new StringLengthAttribute(MaximumLength) { MinimumLength = MinimumLength };
        return value is not IEnumerable items || value is string || items.Cast<object?>().All(length.IsValid);
    }
}
