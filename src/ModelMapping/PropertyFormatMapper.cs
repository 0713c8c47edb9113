/*
 * Translates property format names between the internal and public models and builds public format
 * descriptions. Four internal names get friendly public aliases on the way out, and
 * MapToInternalName turns those aliases back: String becomes shortString, and shortString becomes
 * String again. Names outside the table pass through unchanged in both directions.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using System;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

/// <summary>
/// Handles mapping between internal and public format names, adding public names as aliases where they differ.
/// </summary>
/// <remarks>
/// Different public terms have historically been used for the internal format names.  This class
/// normalizes all incoming names to the internal name, then adds back the public aliases for some common ones.
/// </remarks>
internal class PropertyFormatMapper
{
        /// <summary>
        /// The match ignores case, but unknown names come back with their original casing. For
        /// example, SelectOne gives DropDownList and XhtmlString stays XhtmlString, and internal
        /// names given here also pass through as they are.
        /// </summary>
        public static string MapToInternalName(string publicName)
        {
            // Normalize to the internal name
            return publicName.ToLowerInvariant() switch
            {
                "shortstring" => "String",
                "categorization" => "Category",
                "selectone" => "DropDownList",
                "selectmany" => "CheckBoxList",
                _ => publicName,
            };
        }
    public static Contracts.V1.Content.PropertyFormat MapToPublic(PropertyDefinitionType propertyDefinitionType)
    {
        // Get the public type and item type for this property
        var typeInfo = ContentTypePropertyMapper.MapToPublicType(propertyDefinitionType);

        // Add special handling for specific property format types
        var publicPropertyTypeName = MapToPublicName(propertyDefinitionType.Name);

        // Missing dates become DateTimeOffset.MinValue and missing names become empty strings. A
        // hidden internal type is reported as deleted.
        var publicPropertyFormat = new Contracts.V1.Content.PropertyFormat(publicPropertyTypeName, typeInfo.Type, typeInfo.ItemType)
        {
            DisplayName = propertyDefinitionType.DisplayName ?? "",
            IsDeleted = propertyDefinitionType.Hidden,
            Created = propertyDefinitionType.Created?.ToTimeStamp() ?? DateTimeOffset.MinValue,
            CreatedBy = propertyDefinitionType.CreatedBy ?? "",
            LastModified = propertyDefinitionType.Saved?.ToTimeStamp() ?? DateTimeOffset.MinValue,
            LastModifiedBy = propertyDefinitionType.SavedBy ?? "",
        };

        return publicPropertyFormat;
    }

    /// <summary>
    /// Must stay the inverse of MapToInternalName so that aliased names round-trip.
    /// </summary>
    private static string MapToPublicName(string internalName)
    {
        // Friendly public aliases for common internal format names
        return internalName.ToLowerInvariant() switch
        {
            "string" => "shortString",
            "category" => "categorization",
            "dropdownlist" => "selectOne",
            "checkboxlist" => "selectMany",
            _ => internalName,
        };
    }
}
