/*
 * Maps property groups between the internal tab definitions and the public model, renaming two
 * internal keys to friendlier public ones through a pair of case-insensitive lookup tables. A
 * tab's source depends on whether a group definition with the same name exists, and server group
 * definitions always report the server source. Incoming groups update an existing tab definition
 * or create a new one.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using Dalnonix.Cms.Service.V1.Content.ModelMapping;
using System;
using System.Collections.Generic;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class PropertyGroupMapper
{
    /// <summary>
    /// Used only to look up group definitions by tab name when working out a tab's source.
    /// </summary>
    private GroupDefinitionRepository _groupRepository;

    public PropertyGroupMapper(GroupDefinitionRepository groupRepository)
    {
        _groupRepository = groupRepository;
    }

    /// <summary>
    /// Dictionary that maps internal property group locale keys to the friendlier public key if it is different
    /// from the internal key.
    /// </summary>
    internal static readonly Dictionary<string, string> InternalToPublicMapping = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Information", "Content" },      // CMS uses 'Information' key, but friendlier to use 'Content'.
        { "Advanced", "Settings" },        // CMS uses 'Advanced' key, but friendlier to use 'Settings'.
    };

    /// <summary>
    /// Dictionary that maps property group locale keys to internal keys if it is different to public key.
    /// </summary>
    internal static readonly Dictionary<string, string> PublicToInternalMapping = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Content", "Information" },      // CMS uses 'Information' key, but friendlier to use 'Content'.
        { "Settings", "Advanced" },        // CMS uses 'Advanced' key, but friendlier to use 'Settings'.
    };

    /// <summary>
    /// The lookup ignores case, so information gives Content, and unmapped keys come back
    /// unchanged.
    /// </summary>
    public string MapToPublicKey(string internalKey)
    {
        // Check overrides for friendlier keys
        if (!InternalToPublicMapping.TryGetValue(internalKey, out var publicKey))
        {
            return internalKey;
        }

        return publicKey;
    }

    /// <summary>
    /// Relies on PublicToInternalMapping being the exact inverse of InternalToPublicMapping, so
    /// Content maps to Information and back again.
    /// </summary>
    public string MapToInternalKey(string publicKey)
    {
        // Check overrides for friendlier keys
        if (!PublicToInternalMapping.TryGetValue(publicKey, out var internalKey))
        {
            return publicKey;
        }

        return internalKey;
    }

    public PropertyGroup MapToPublic(TabDefinition tabDefinition)
    {
        // The display name falls back to the public key, so an untitled Information tab shows
        // Content.
        var key = MapToPublicKey(tabDefinition.Name);
        var publicPropertyGroup = new PropertyGroup
        {
            Key = key,
            DisplayName = string.IsNullOrEmpty(tabDefinition.DisplayName) ? key : tabDefinition.DisplayName,
            Source = GetSource(tabDefinition),
            SortOrder = tabDefinition.SortIndex,
            Created = tabDefinition.Created?.ToTimeStamp() ?? DateTimeOffset.MinValue,
            CreatedBy = tabDefinition.CreatedBy ?? "",
            LastModified = tabDefinition.Saved?.ToTimeStamp() ?? DateTimeOffset.MinValue,
            LastModifiedBy = tabDefinition.SavedBy ?? "",
        };

        return publicPropertyGroup;
    }

    public PropertyGroup MapToPublic(GroupDefinition groupDefinition)
    {
        // Unlike tabs, the key is not passed through the friendly-name tables and no audit fields
        // are set.
        var propertyGroup = new PropertyGroup()
        {
            Key = groupDefinition.Name,
            DisplayName = string.IsNullOrEmpty(groupDefinition.DisplayName) ? groupDefinition.Name : groupDefinition.DisplayName,
            Source = "_server",
            SortOrder = groupDefinition.Order,
        };
        return propertyGroup;
    }

    public TabDefinition MapToInternal(PropertyGroup publicGroup, TabDefinition? existing = null)
    {
        // Only a new tab takes its name from the public key. An existing tab keeps its name and
        // only gets a new display name and sort order.
        if (existing is null)
        {
            existing = new TabDefinition()
            {
                Name = GetPropertyGroupName(publicGroup),
            };
        }

        existing.DisplayName = publicGroup.DisplayName;
        existing.SortIndex = publicGroup.SortOrder;
        return existing;
    }

    private string GetSource(TabDefinition tabDefinition)
    {
        // A matching group definition takes precedence over the system flag, so a system tab that
        // has one reports _server. Otherwise an empty string means neither applies.
        if (_groupRepository.Load(tabDefinition.Name) is not null)
        {
            return "_server";
        }

        return tabDefinition.IsSystemTab ? "_system" : "";
    }

    private string GetPropertyGroupName(PropertyGroup publicGroup)
    {
        // A blank key gets a fresh name from ResourceKey.New instead of an empty tab name.
        if (string.IsNullOrWhiteSpace(publicGroup.Key))
        {
            return ResourceKey.New();
        }

        return MapToInternalKey(publicGroup.Key);
    }
}
