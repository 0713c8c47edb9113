/*
 * Stand-in for the CMS framework: a content type refers to a content type that does not exist;
 * Data["PropertyName"] names the property holding the reference, when one does.
 */
namespace EPiServer.DataAbstraction;

public class InvalidDependencyException : Exception
{
    public InvalidDependencyException(string message, string? propertyName = null)
        : base(message)
    {
        if (propertyName is not null)
            Data["PropertyName"] = propertyName;
    }
}
