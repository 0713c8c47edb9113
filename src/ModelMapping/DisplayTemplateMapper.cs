/*
 * Converts display templates between the CMS model and the public contract, including each
 * template's settings and each setting's choices. Mapping to the public model always builds new
 * objects, with setting and choice dictionaries keyed case-insensitively. Mapping to the internal
 * model either fills a new template or overwrites a given one in place. The injected mappers
 * translate base type and content type values in both directions, and leave them empty when they
 * are absent.
 */
using EPiServer.DataAbstraction;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using DisplayTemplate = Dalnonix.Cms.Contracts.V1.Content.DisplayTemplate;
using DisplaySetting = Dalnonix.Cms.Contracts.V1.Content.DisplaySetting;
using DisplaySettingChoice = Dalnonix.Cms.Contracts.V1.Content.DisplaySettingChoice;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class DisplayTemplateMapper
{
    private readonly ContentTypeMapper contentTypeMapper;
    private readonly ContentBaseTypeMapper baseTypeMapper;

    public DisplayTemplateMapper(ContentTypeMapper contentTypeMapper, ContentBaseTypeMapper baseTypeMapper)
    {
        this.contentTypeMapper = contentTypeMapper;
        this.baseTypeMapper = baseTypeMapper;
    }

    /// <summary>
    /// A missing content type becomes an empty string, but a missing base type stays null. A
    /// missing name becomes an empty string. Saved and SavedBy feed the public LastModified fields.
    /// If two setting keys differ only in case, ToDictionary throws because of the case-insensitive
    /// comparer.
    /// </summary>
    public DisplayTemplate MapToPublic(EPiServer.DataAbstraction.DisplayTemplate internalTemplate)
    {
        return new(internalTemplate.Key)
        {
            DisplayName = internalTemplate.Name ?? "",
            NodeType = internalTemplate.NodeType,
            BaseType = internalTemplate.BaseType.HasValue ? baseTypeMapper.MapToPublic(internalTemplate.BaseType.Value) : null,
            ContentType = internalTemplate.ContentTypeID.HasValue ? contentTypeMapper.MapToPublic(internalTemplate.ContentTypeID.Value) : string.Empty,
            IsDefault = internalTemplate.IsDefault,
            Created = internalTemplate.Created.ToTimeStamp(),
            CreatedBy = internalTemplate.CreatedBy,
            LastModified = internalTemplate.Saved.ToTimeStamp(),
            LastModifiedBy = internalTemplate.SavedBy,
            Settings = internalTemplate.Settings.ToDictionary(x => x.Key, MapToPublic, StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Choices use the same case-insensitive keying as settings, so choice keys that differ only in
    /// case also make ToDictionary throw.
    /// </summary>
    private static DisplaySetting MapToPublic(EPiServer.DataAbstraction.DisplaySetting internalSetting)
    {
        return new DisplaySetting
        {
            DisplayName = internalSetting.Name ?? "",
            Editor = internalSetting.Editor,
            SortOrder = internalSetting.SortOrder,
            Choices = internalSetting.Choices.ToDictionary(x => x.Key, MapToPublic, StringComparer.OrdinalIgnoreCase)
        };
    }

    private static DisplaySettingChoice MapToPublic(EPiServer.DataAbstraction.DisplaySettingChoice internalChoice)
    {
        return new DisplaySettingChoice
        {
            DisplayName = internalChoice.Name ?? "",
            SortOrder = internalChoice.SortOrder
        };
    }

    /// <summary>
    /// When an existing template is passed, that same instance is changed and returned, and its Key
    /// is left as it was. Only a newly created template gets a key from GetDisplayTemplateKey.
    /// </summary>
    public EPiServer.DataAbstraction.DisplayTemplate MapToInternal(DisplayTemplate publicTemplate, EPiServer.DataAbstraction.DisplayTemplate? internalTemplate = null)
    {
        internalTemplate ??= new()
        {
            Key = GetDisplayTemplateKey(publicTemplate)
        };
        internalTemplate.Name = publicTemplate.DisplayName;
        internalTemplate.NodeType = publicTemplate.NodeType;
        internalTemplate.BaseType = publicTemplate.BaseType.HasValue ? baseTypeMapper.MapToInternal(publicTemplate.BaseType.Value) : null;
        // A null or empty content type clears ContentTypeID instead of being looked up.
        internalTemplate.ContentTypeID = !string.IsNullOrEmpty(publicTemplate.ContentType) ? contentTypeMapper.MapToInternal(publicTemplate.ContentType) : null;
        internalTemplate.IsDefault = publicTemplate.IsDefault;
        // Settings are replaced, not merged: any internal setting whose key is missing from the
        // public dictionary is dropped.
        internalTemplate.Settings.Clear(); // Remove all
        internalTemplate.Settings.AddRange(publicTemplate.Settings.Select(x => MapToInternal(x.Key, x.Value))); // Add updated
        return internalTemplate;
    }

    /// <summary>
    /// The dictionary key becomes the setting's Key, and the choices are rebuilt from scratch in
    /// the same way.
    /// </summary>
    private static EPiServer.DataAbstraction.DisplaySetting MapToInternal(string key, DisplaySetting publicSetting)
    {
        return new()
        {
            Key = key,
            Name = publicSetting.DisplayName,
            Editor = publicSetting.Editor,
            SortOrder = publicSetting.SortOrder,
            Choices = [.. publicSetting.Choices.Select(x => MapToInternal(x.Key, x.Value))]
        };

    }

    private static EPiServer.DataAbstraction.DisplaySettingChoice MapToInternal(string key, DisplaySettingChoice publicChoice)
    {
        return new()
        {
            Key = key,
            Name = publicChoice.DisplayName,
            SortOrder = publicChoice.SortOrder
        };
    }

    /// <summary>
    /// A null, empty or whitespace key gets a generated one of the form "DisplayTemplate_" plus a
    /// new ContentKey. Any other key is used exactly as supplied.
    /// </summary>
    private static string GetDisplayTemplateKey(DisplayTemplate publicTemplate)
    {
        if (string.IsNullOrWhiteSpace(publicTemplate.Key))
        {
            return $"DisplayTemplate_{ContentKey.New()}";
        }
        return publicTemplate.Key;
    }
}
