/*
 * Base for mappers that copy one kind of editor setting from a settings container onto a public
 * property, and back again.
 */
using EPiServer.Core.PropertySettings;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Text.Json.Nodes;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal abstract class PropertySettingsMapper
{
    public abstract void MapToPublic(ContentTypeProperty property, PropertySettingsContainer container);

    public abstract void MapToInternal(PropertySettingsMappingContext context);
}
