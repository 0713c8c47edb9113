/*
 * Stand-in for the CMS framework: ties content to a source item (by GUID and language) through a
 * binding definition.
 */
using System.Globalization;

namespace EPiServer.ContentBindings;

public class ContentBinding
{
    public ContentBinding(string bindingDefinitionKey, Guid contentGuid, CultureInfo language)
    {
        BindingDefinitionKey = bindingDefinitionKey;
        ContentGuid = contentGuid;
        Language = language;
    }

    public string? BindingDefinitionKey { get; }

    public Guid ContentGuid { get; }

    public CultureInfo? Language { get; }
}
