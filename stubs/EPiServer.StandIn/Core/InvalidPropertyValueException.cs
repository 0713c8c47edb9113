/*
 * Stand-in for the CMS framework: the exception for a refused property value (or uploaded file),
 * naming the property. Callers catch it; the stand-in's stores refuse nothing this way.
 */
namespace EPiServer.Core;

public class InvalidPropertyValueException : Exception
{
    public string PropertyName { get; }
}
