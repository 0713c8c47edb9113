/*
 * Adapts the property-level mapper contract to array item definitions. A list mapper applies only
 * to Array properties that have non-null Items whose item type its own CanMap accepts. Every other
 * member forwards property.Items to the matching item-level abstract overload, so subclasses
 * implement only ArrayItem versions.
 */
using EPiServer.Validation;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.PropertyDefinitions;
internal abstract class ListPropertyValidationSettingsMapper : PropertyValidationSettingsMapper
{
    public abstract bool CanMap(ArrayItem items);

    protected abstract void MapToPublic(ArrayItem items, IPropertyValidationSettings validationSetting);

    protected abstract void MapToPublic(ArrayItem items, ValidationAttribute serverModelAttribute);

    protected abstract IEnumerable<IPropertyValidationSettings> MapToInternal(ArrayItem items, PropertyValidationSettingsMappingContext context);

    /// <summary>
    /// This is the only null check on Items. The forwarding members below pass property.Items
    /// without checking, so they must only be called when this CanMap has returned true.
    /// </summary>
    public override bool CanMap(ContentTypeProperty property)
        => property.Type == PropertyDataType.Array && property.Items is not null && CanMap(property.Items);

    public override IEnumerable<IPropertyValidationSettings> MapToInternal(
        ContentTypeProperty property,
        PropertyValidationSettingsMappingContext context)
        => MapToInternal(property.Items, context);

    protected override void MapToPublic(ContentTypeProperty property, IPropertyValidationSettings validationSetting)
        => MapToPublic(property.Items, validationSetting);

    protected override void MapToPublic(ContentTypeProperty property, ValidationAttribute serverModelAttribute)
        => MapToPublic(property.Items, serverModelAttribute);
}
