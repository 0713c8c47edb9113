/*
 * Stand-in for the CMS framework: on a list property, the range every item must lie in (shaped
 * like RangeAttribute).
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ItemRangeAttribute : ValidationAttribute
{
    public Type OperandType { get; }

    public object Minimum { get; }

    public object Maximum { get; }

    public bool ConvertValueInInvariantCulture { get; }
}
