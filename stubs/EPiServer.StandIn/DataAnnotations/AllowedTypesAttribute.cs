/*
 * Stand-in for the CMS framework: on a content model property, lists the content types the
 * property may and may not refer to; both lists start empty.
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class AllowedTypesAttribute : ValidationAttribute
{
    public Type[] AllowedTypes { get; } = [];

    public Type[] RestrictedTypes { get; } = [];
}
