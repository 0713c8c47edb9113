/*
 * Stand-in for the CMS framework: marks a content model property as a system property, one the
 * API does not publish or let clients define.
 */
namespace EPiServer.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class SystemPropertyAttribute : Attribute
{
}
