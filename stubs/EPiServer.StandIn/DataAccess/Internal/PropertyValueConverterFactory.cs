/*
 * Stand-in for the CMS framework: hands out the value converter for a property class. Every
 * property class is stored as JSON in the stand-in.
 */
namespace EPiServer.DataAccess.Internal;

public class PropertyValueConverterFactory
{
    private readonly JsonPropertyValueConverter _jsonConverter = new();

    public IPropertyValueConverter Get(Type propertyDataType) => _jsonConverter;
}
