/*
 * Stand-in for the CMS framework: on a list property, the length every text item must have.
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ItemStringLengthAttribute : ValidationAttribute
{
    public int MaximumLength { get; }

    public int MinimumLength { get; }
}
