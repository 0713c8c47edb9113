using EPiServer.Core;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

/// <summary>
/// Context for mapping a specific property on a content type.
/// </summary>
/// <param name="Key">The key of the property being mapped.</param>
/// <param name="CurrentLanguage">The current language of the property being mapped.</param>
/// <param name="SkipValidation">Skip validation of the property during mapping.</param>
/// <param name="CurrentProperty">The current property being mapped.  This is useful for getting information like parent or block type.</param>
/// <param name="PropertyDataMapper">The property data mapper for additional mapping operations.</param>
internal record struct PropertyMappingContext(string Key,
                                              string CurrentLanguage,
                                              SkipValidation SkipValidation,
                                              PropertyData CurrentProperty,
                                              PropertyDataMapper PropertyDataMapper,
                                              bool IsArrayItem = false);
