/*
 * Base for mappers that turn validation settings and server validation attributes into public
 * property details, and turn public details back into validation settings.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

/// <summary>
/// Mapper for validatation settings.
/// </summary>
internal abstract class PropertyValidationSettingsMapper
{
    public abstract bool CanMap(ContentTypeProperty property);

    /// <summary>
    /// Both public overloads hand each item to the matching protected overload, so a subclass
    /// normally overrides only the per-item methods. An empty sequence leaves the property
    /// unchanged.
    /// </summary>
    public virtual void MapToPublic(ContentTypeProperty property, IEnumerable<IPropertyValidationSettings> validationSettings)
    {
        foreach (var validationSetting in validationSettings)
        {
            MapToPublic(property, validationSetting);
        }
    }

    public virtual void MapToPublic(ContentTypeProperty property, IEnumerable<ValidationAttribute> serverModelAttributes)
    {
        foreach (var serverModelAttribute in serverModelAttributes)
        {
            MapToPublic(property, serverModelAttribute);
        }
    }

    protected abstract void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting);

    protected abstract void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute);

    /// <summary>
    /// Builds the internal validation settings for the property, and the context supplies its key
    /// and content type.
    /// </summary>
    public abstract IEnumerable<IPropertyValidationSettings> MapToInternal(ContentTypeProperty property, PropertyValidationSettingsMappingContext context);
}
