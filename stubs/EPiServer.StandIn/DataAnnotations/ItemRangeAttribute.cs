/*
 * Stand-in for the CMS framework: on a list property, the range every item must lie in (shaped
 * like RangeAttribute, which checks each item).
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ItemRangeAttribute : ValidationAttribute
{
    public ItemRangeAttribute(int minimum, int maximum) : this(typeof(int), minimum, maximum)
    {
    }

    public ItemRangeAttribute(double minimum, double maximum) : this(typeof(double), minimum, maximum)
    {
    }

    public ItemRangeAttribute(Type type, string minimum, string maximum) : this(type, (object)minimum, maximum)
    {
    }

    private ItemRangeAttribute(Type type, object minimum, object maximum)
    {
        OperandType = type;
        Minimum = minimum;
        Maximum = maximum;
    }

    public Type OperandType { get; }

    public object Minimum { get; }

    public object Maximum { get; }

    public bool ConvertValueInInvariantCulture { get; set; }

    public override bool IsValid(object? value)
    {
        var range = new RangeAttribute(OperandType, Convert.ToString(Minimum, System.Globalization.CultureInfo.InvariantCulture)!, Convert.ToString(Maximum, System.Globalization.CultureInfo.InvariantCulture)!)
        {
            ConvertValueInInvariantCulture = ConvertValueInInvariantCulture,
            ParseLimitsInInvariantCulture = true,
        };
        return value is not IEnumerable items || value is string || items.Cast<object?>().All(range.IsValid);
    }
}
