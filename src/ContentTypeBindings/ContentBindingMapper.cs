/*
 * Converts content bindings between the public contract and the internal binding model in both
 * directions, with null mapping to null. The referenced content is translated by the injected
 * reference mapper, using the content GUID and the language name.
 */
using System.Globalization;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using EpiContentBinding = EPiServer.ContentBindings.ContentBinding;

namespace Dalnonix.Cms.Service.V1.Content.ContentTypeBindings;

internal class ContentBindingMapper
{
    private readonly ContentReferenceMapper _contentReferenceMapper;


    public ContentBindingMapper(ContentReferenceMapper contentReferenceMapper)
    {
        _contentReferenceMapper = contentReferenceMapper;
    }

    public ContentBinding? ToPublic(EpiContentBinding? binding)
    {
        // A missing definition key becomes an empty string, and a missing language passes null as
        // the locale.
        return binding is null ? null : new ContentBinding
        {
            ContentTypeBinding = binding.BindingDefinitionKey ?? string.Empty,
            Source = _contentReferenceMapper.MapToPublic(binding.ContentGuid, binding.Language?.Name)
        };
    }

    public EpiContentBinding? ToInternal(ContentBinding? binding)
    {
        // A source key that does not parse as a GUID becomes Guid.Empty instead of failing. The
        // locale must name a culture that CultureInfo.GetCultureInfo knows, otherwise the
        // conversion throws.
        return binding is null
            ? null
            : new EpiContentBinding(binding.ContentTypeBinding,
                    ContentKey.TryParseToGuid(binding.Source.Key, out var g) ? g : Guid.Empty,
                    CultureInfo.GetCultureInfo(binding.Source.Locale));
    }
}
