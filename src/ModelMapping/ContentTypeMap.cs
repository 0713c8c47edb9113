/*
 * Holds one public content type alongside its internal state: the existing internal type, the
 * updated type, the updated availability settings, and per-property settings maps. The constructor
 * sets the public type and an empty settings list, so callers can add to the list without a null
 * check. The internal type and availability stay null until they are assigned.
 */
using EPiServer;
using EPiServer.DataAbstraction;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.Problems;
using System.Collections.Generic;
using System.Text.Json;
using ContentType = EPiServer.DataAbstraction.ContentType;
using PropertyDefinition = EPiServer.DataAbstraction.PropertyDefinition;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class ContentTypeMap
{
    public ContentTypeMap(Dalnonix.Cms.Contracts.V1.Content.ContentType publicType)
    {
        PublicType = publicType;
        UpdatedInternalSettings = new List<PropertySettingsMap>();
    }

    public Dalnonix.Cms.Contracts.V1.Content.ContentType PublicType { get; set; }
    public ContentType? ExistingInternalType { get; set; }
    public ContentType? UpdatedInternalType { get; set; }
    public AvailableSetting? UpdatedInternalAvailability { get; set; }
    public List<PropertySettingsMap> UpdatedInternalSettings { get; set; }
}
