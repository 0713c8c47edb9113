/*
 * Stand-in for the CMS framework: on a list property, the pattern every item must match.
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ItemRegularExpressionAttribute : ValidationAttribute
{
    public string Pattern { get; }
}
