/*
 * Stand-in for the CMS framework: on a list property, the minimum and maximum number of items.
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ListItemsAttribute : ValidationAttribute
{
    public int Minimum { get; }

    public int Maximum { get; }
}
