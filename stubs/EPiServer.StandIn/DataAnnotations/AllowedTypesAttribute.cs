/*
 * Stand-in for the CMS framework: on a content model property, lists the content types the
 * property may and may not refer to. The content repository checks the types; the attribute
 * itself accepts every value.
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class AllowedTypesAttribute : ValidationAttribute
{
    public AllowedTypesAttribute(params Type[] allowedTypes) => AllowedTypes = allowedTypes ?? [];

    public Type[] AllowedTypes { get; set; }

    public Type[] RestrictedTypes { get; set; } = [];

    public override bool IsValid(object? value) => true;
}
