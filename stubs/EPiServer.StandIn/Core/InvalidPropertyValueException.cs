/*
 * Stand-in for the CMS framework: thrown when a property value (or an uploaded file) is refused;
 * names the property.
 */
namespace EPiServer.Core;

public class InvalidPropertyValueException : Exception
{
    public InvalidPropertyValueException(string propertyName, string message) : base(message)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}
