/*
 * Stand-in for the CMS framework: on a list property, the minimum and maximum number of items.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ListItemsAttribute : ValidationAttribute
{
    public ListItemsAttribute(int maximum) : this(0, maximum)
    {
    }

    public ListItemsAttribute(int minimum, int maximum)
    {
        Minimum = minimum;
        Maximum = maximum;
    }

    public int Minimum { get; }

    public int Maximum { get; }

    public override bool IsValid(object? value)
    {
        if (value is not IEnumerable items || value is string)
        {
            return true;
        }
        var count = items.Cast<object?>().Count();
        return count >= Minimum && count <= Maximum;
    }
}
