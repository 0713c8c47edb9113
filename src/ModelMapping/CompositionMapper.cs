/*
 * Converts visual-builder composition trees between the platform's node classes and the public
 * CompositionNode contract, in both directions. Outbound, the platform mapper first turns an
 * experience or section into a node tree, which is then walked recursively under the root path
 * "composition": shared blocks become references, and inline blocks become a content type plus
 * properties. Inbound, the public tree is rebuilt bottom-up, with children mapped before their
 * parent. Any error recorded in the shared OperationContext below a node makes that node null, and
 * the finished root is handed to the platform mapper to fill the experience or section. Nodes sent
 * without an id get fresh GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.SpecializedProperties;
using EPiServer.VisualBuilder;
using EPiServer.VisualBuilder.Compositions;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;
using Dalnonix.Cms.Service.V1.Problems;
using CompositionNode = Dalnonix.Cms.Contracts.V1.Content.CompositionNode;
using ContentReference = Dalnonix.Cms.Contracts.V1.Content.ContentReference;
using PublicCompositionDisplaySettings = Dalnonix.Cms.Contracts.V1.Content.CompositionDisplaySettings;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal class CompositionMapper
{
    private IContentTypeRepository _contentTypeRepository;
    private EPiContentLoader _contentRepository;
    private IBlockPropertyFactory _blockFactory;
    /// <summary>
    /// Platform mapper that turns content into composition trees and populates content from them;
    /// it is a different type from this class despite the similar name.
    /// </summary>
    private ICompositionMapper _compositionMapper;
    private PropertyDataMapper _propertyDataMapper;
    private JsonPropertyMapper _jsonPropertyMapper;
    private BlockConverter _blockConverter;

    /// <summary>
    /// Root of every outbound path, so nested nodes are reported as e.g.
    /// "composition.nodes[0].nodes[2]".
    /// </summary>
    private const string RootPath = "composition";

    // Node types that support Layout (section wrappers, not leaf components or dynamic structure nodes)
    private readonly HashSet<string> _layoutableNodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "experience",
        "section"
    };

    public CompositionMapper(
        IContentTypeRepository contentTypeRepository,
        EPiContentLoader contentRepository,
        IBlockPropertyFactory blockFactory,
        ICompositionMapper compositionMapper,
        PropertyDataMapper propertyDataMapper,
        JsonPropertyMapper jsonPropertyMapper,
        BlockConverter blockConverter)
    {
        _contentTypeRepository = contentTypeRepository;
        _contentRepository = contentRepository;
        _blockFactory = blockFactory;
        _compositionMapper = compositionMapper;
        _propertyDataMapper = propertyDataMapper;
        _jsonPropertyMapper = jsonPropertyMapper;
        _blockConverter = blockConverter;
    }

    /// <summary>
    /// Only experiences and sections have compositions; any other content yields null rather than
    /// an error.
    /// </summary>
    public CompositionNode? MapToPublic(IContent epiContent)
    {
        EPiServer.VisualBuilder.Compositions.CompositionNode? epiComposition = null;

        if (epiContent is ExperienceData experienceData)
        {
            epiComposition = _compositionMapper.ToComposition(experienceData, false);
        }
        else if (epiContent is SectionData sectionData)
        {
            epiComposition = _compositionMapper.ToSectionComposition(sectionData, false);
        }

        // The root is mapped with isTopNode true, so a root section is always emitted inline with
        // its children even when it is itself content.
        if (epiComposition != null)
            return MapToPublic(epiComposition, RootPath, epiContent.Locale(), true);
        return null;
    }

    /// <summary>
    /// Inbound entry point: maps context.Public starting at context.Path, then writes the result
    /// into context.Internal. If Internal is neither an experience nor a section, nothing is
    /// populated and no error is added.
    /// </summary>
    public async Task MapToInternalAsync(CompositionMappingContext context)
    {
        var epiComposition = await MapToInternalAsync(context, context.Public, context.Path, context.Internal.Locale(), true);
        // Null means errors were already recorded while mapping, so there is nothing valid to
        // populate.
        if (epiComposition == null)
            return;
            
        // Populate into either an ExperienceData or a SectionData based on incoming type
        if (context.Internal is ExperienceData experienceData)
        {
            // Only a public "experience" root produces a Composition, so e.g. a "section" root
            // sent for an experience is rejected at the root's nodeType.
            if (epiComposition is Composition comp)
                _compositionMapper.Populate(experienceData, comp);
            else
                context.AddModelError("The node type must be 'experience' for experiences.", context.GetMemberPath("nodeType"));
        }
        else if (context.Internal is SectionData sectionData)
        {
            if (epiComposition is SectionNode sectionNode)
                _compositionMapper.PopulateSection(sectionData, sectionNode);
            else
                context.AddModelError("The node type must be 'section' for sections.", context.GetMemberPath("nodeType"));
        }
    }

    /// <summary>
    /// Turns a platform property path into the public path shape. Example:
    /// "Composition.Nodes[0].DisplayTemplateKey" becomes
    /// ".Nodes[0].displaySettings.displayTemplate", and "Composition.Nodes[0].SectionData.Key"
    /// becomes ".Nodes[0].component.id". DisplayTemplateKey is replaced before the bare "Key" so it
    /// does not end up as "displayTemplateid"; any other "Key" substring anywhere in the path
    /// becomes "id".
    /// </summary>
    internal static string MapCompositionPath(string path)
    {
        return path
            .Replace("Composition", "")
            .Replace(".DisplaySettings.", ".displaySettings.settings.")
            .Replace("DisplayTemplateKey", "displaySettings.displayTemplate")
            .Replace("SectionData", "component")
            .Replace("Key", "id");
    }

    private CompositionNode MapToPublic(EPiServer.VisualBuilder.Compositions.CompositionNode epiComposition,
        string currentPath, string locale, bool isTopNode = false)
    {
        // The component is mapped first because its reference decides whether this node's children
        // are walked.
        var component = MapToPublicComponent(epiComposition, currentPath, locale, isTopNode);
        var nodes = new List<CompositionNode>();
        // Children are emitted for the root, or when the component has no reference; a referenced
        // node is emitted as the reference alone, without its children. Each child path appends
        // its index, e.g. "composition.nodes[1]".
        if (epiComposition is StructureNode epiNode && (isTopNode || ContentReference.IsNullOrEmpty(component?.Reference)))
        {
            for (int i = 0; i < epiNode.Nodes.Count; i++)
            {
                nodes.Add(MapToPublic(epiNode.Nodes[i], $"{currentPath}.nodes[{i}]", locale));
            }
        }

        // DisplaySettings is set only when the node has a template or at least one setting, so
        // unstyled nodes emit null instead of an empty object.
        var publicComposition = new CompositionNode
        {
            Id = epiComposition.Key,
            DisplayName = epiComposition.Name,
            NodeType = epiComposition.NodeType,
            // Prevent Layout from leaking onto non-layoutable nodes (e.g. components, structure-nodes)
            LayoutType = _layoutableNodes.Contains(epiComposition.NodeType) ? epiComposition.LayoutType : string.Empty,
            DisplaySettings = epiComposition.IsStyled()
                ? new PublicCompositionDisplaySettings
                {
                    DisplayTemplate = epiComposition.DisplayTemplateKey,
                    Settings = epiComposition.DisplaySettings?.ToDictionary(StringComparer.OrdinalIgnoreCase)
                }
                : null,
            Component = component,
            Nodes = nodes.Count > 0 ? nodes : null
        };

        return publicComposition;
    }

    /// <summary>
    /// Returns inline data for blocks that are not standalone content, a GUID reference for blocks
    /// that are, and null for structure nodes that carry no component.
    /// </summary>
    private ContentComponent? MapToPublicComponent(EPiServer.VisualBuilder.Compositions.CompositionNode epiComposition,
        string currentPath, string locale, bool isTopNode)
    {
        switch (epiComposition)
        {
            case ComponentNode node:
                {
                    var blockType = _contentTypeRepository.Load(node.Component.ContentTypeID);
                    // A block that is also IContent is a shared content item, so only its
                    // ContentGuid is emitted as a key reference.
                    var component = node.Component as IContent;
                    if (component is null)
                    {
                        return MapBlockToComponent(node.Component, blockType.Name, currentPath, locale);
                    }

                    return new ContentComponent
                    {
                        Reference = new(ContentKey.FormatAsKey(component.ContentGuid))
                    };
                }

            case SectionNode section:
                {
                    var sectionType = _contentTypeRepository.Load(section.SectionData.ContentTypeID);
                    var component = section.SectionData as IContent;
                    // A top-level section is the content being mapped, so it is always inlined
                    // rather than turned into a reference to itself.
                    if (component is null || isTopNode)
                    {
                        return MapBlockToComponent(section.SectionData, sectionType.Name, currentPath, locale);
                    }

                    return new ContentComponent
                    {
                        Reference = new(ContentKey.FormatAsKey(component.ContentGuid))
                    };
                }

            case StructureNode:
                return null;

            default:
                // Any node subclass not handled above stops the whole mapping rather than being
                // silently dropped.
                throw new InvalidOperationException($"Unknown composition node type '{epiComposition.GetType().FullName}'.");
        }
    }

    /// <summary>
    /// Converts the block's properties through BlockConverter under the node's path and locale,
    /// then wraps them with the type name supplied by the caller.
    /// </summary>
    private ContentComponent MapBlockToComponent(BlockData block, string blockType, string currentPath, string locale)
    {
        var publicData = _blockConverter.ToPublic(
            block,
            new PropertyMappingContext(currentPath, locale, SkipValidation.Both, new PropertyBlock<BlockData>(block), _propertyDataMapper)
        );
        return new ContentComponent
        {
            ContentType = blockType,
            Properties = publicData.Properties,
            Binding = publicData.Binding
        };
    }

    /// <summary>
    /// Maps one public node and its subtree. Every child is still mapped after a sibling fails, so
    /// all child errors get reported; an empty entry in the node list, however, stops at once.
    /// Returns null whenever this subtree added any error.
    /// </summary>
    private async Task<EPiServer.VisualBuilder.Compositions.CompositionNode?> MapToInternalAsync(OperationContext context, CompositionNode publicComposition, string currentPath, string locale, bool isTopLevel = false)
    {
        var nodes = new List<EPiServer.VisualBuilder.Compositions.CompositionNode>();
        if (publicComposition.Nodes is not null)
        {
            // Errors are compared by count because a child can fail deeper in its own subtree and
            // still leave errors here.
            var errorsBefore = context.ErrorCount;
            var publicNodes = publicComposition.Nodes!.ToList();
            for (int i = 0; i < publicNodes.Count; i++)
            {
                var node = publicNodes[i];
                if (node is null)
                {
                    context.AddModelError("The composition node was empty.", $"{currentPath}.nodes[{i}]");
                    return null;
                }

                var compNode = await MapToInternalAsync(context, node, $"{currentPath}.nodes[{i}]", locale);
                if (compNode is not null)
                    nodes.Add(compNode);
            }

            if (context.ErrorCount != errorsBefore)
                return null;
        }

        // Matching ignores case, but each created node keeps NodeType exactly as sent. Case order
        // matters: each guarded case must come before its unguarded fallback.
        switch (publicComposition.NodeType.ToLowerInvariant())
        {
            case "experience":
                // An experience takes no component; it only wraps its already-mapped children.
                return new Composition
                {
                    Key = string.IsNullOrEmpty(publicComposition.Id)
                        ? GenerateNodeId()
                        : publicComposition.Id,
                    Name = publicComposition.DisplayName,
                    NodeType = publicComposition.NodeType,
                    LayoutType = publicComposition.LayoutType,
                    DisplayTemplateKey = publicComposition.DisplaySettings?.DisplayTemplate,
                    DisplaySettings = publicComposition.DisplaySettings?.Settings is not null
                        ? new Dictionary<string, string>(publicComposition.DisplaySettings.Settings!, StringComparer.OrdinalIgnoreCase)
                        : null,
                    Nodes = nodes,
                };
            // A nested section needs a component, but the top-level section may omit one and gets
            // null SectionData. The cast below throws when the component resolves to a block that
            // is not section data, for example a referenced ordinary block.
            case "section" when publicComposition.Component is not null || isTopLevel:
                var sectionData = publicComposition.Component is not null
                    ? await MapComponentToInternalAsync(context, publicComposition.Component, currentPath, locale)
                    : null;
                if (publicComposition.Component is not null && sectionData is null)
                    return null;
                try
                {
                    return new SectionNode
                    {
                        Key = !string.IsNullOrEmpty(publicComposition.Id)
                            ? publicComposition.Id
                            : GenerateNodeId(),
                        Name = string.IsNullOrEmpty(publicComposition.DisplayName)
                            ? publicComposition.Component?.ContentType ?? string.Empty
                            : publicComposition.DisplayName,
                        NodeType = publicComposition.NodeType,
                        LayoutType = publicComposition.LayoutType,
                        DisplayTemplateKey = publicComposition.DisplaySettings?.DisplayTemplate,
                        DisplaySettings = publicComposition.DisplaySettings?.Settings is not null
                            ? new Dictionary<string, string>(publicComposition.DisplaySettings.Settings!, StringComparer.OrdinalIgnoreCase)
                            : null,
                        SectionData = (SectionData)sectionData!,
                        Nodes = nodes,
                    };
                }
                catch (InvalidCastException)
                {
                    context.AddModelError("The component type is not based on section base type.", $"{currentPath}.nodeType");
                    return null;
                }
            // Reached only for a nested section without a component, because the guarded case
            // above takes all other sections.
            case "section": // isTopLevel = false , no components
                context.AddModelError($"Composition node at '{currentPath}' is of type 'section' but does not have the required 'component' property defined.", currentPath);
                return null;
            case "component" when publicComposition.Component is not null:
                {
                    // A referenced component keeps the existing shared block; an inline one is
                    // built fresh from its content type and properties below.
                    if (publicComposition.Component.Reference is not null)
                    {
                        var block = LoadComponent(context, publicComposition.Component.Reference, currentPath);
                        if (block is null)
                            return null;

                        return new ComponentNode
                        {
                            Key = !string.IsNullOrEmpty(publicComposition.Id)
                                ? publicComposition.Id
                                : GenerateNodeId(),
                            Name = string.IsNullOrEmpty(publicComposition.DisplayName)
                                ? publicComposition.Component?.ContentType ?? string.Empty
                                : publicComposition.DisplayName,
                            NodeType = publicComposition.NodeType,
                            LayoutType = publicComposition.LayoutType,
                            DisplayTemplateKey = publicComposition.DisplaySettings?.DisplayTemplate,
                            DisplaySettings = publicComposition.DisplaySettings?.Settings is not null
                                ? new Dictionary<string, string>(publicComposition.DisplaySettings.Settings!, StringComparer.OrdinalIgnoreCase)
                                : null,
                            Component = block,
                        };
                    }

                    var componentData = await MapComponentToInternalAsync(context, publicComposition.Component, currentPath, locale);
                    if (componentData is null)
                        return null;

                    return new ComponentNode
                    {
                        Key = !string.IsNullOrEmpty(publicComposition.Id)
                            ? publicComposition.Id
                            : GenerateNodeId(),
                        Name = string.IsNullOrEmpty(publicComposition.DisplayName)
                            ? publicComposition.Component?.ContentType ?? string.Empty
                            : publicComposition.DisplayName,
                        NodeType = publicComposition.NodeType,
                        LayoutType = publicComposition.LayoutType,
                        DisplayTemplateKey = publicComposition.DisplaySettings?.DisplayTemplate,
                        DisplaySettings = publicComposition.DisplaySettings?.Settings is not null
                            ? new Dictionary<string, string>(publicComposition.DisplaySettings.Settings!, StringComparer.OrdinalIgnoreCase)
                            : null,
                        Component = componentData,
                    };
                }
            // Reached only when a component node has no component object.
            case "component":
                context.AddModelError($"Composition node at '{currentPath}' is of type 'component' but does not have the required 'component' property defined.", currentPath);
                return null;
            // Any other node type becomes a structure node that only groups its mapped children
            // and has no component.
            default:
                return new StructureNode
                {
                    Key = !string.IsNullOrEmpty(publicComposition.Id)
                        ? publicComposition.Id
                        : GenerateNodeId(),
                    Name = publicComposition.DisplayName,
                    NodeType = publicComposition.NodeType,
                    LayoutType = publicComposition.LayoutType,
                    DisplayTemplateKey = publicComposition.DisplaySettings?.DisplayTemplate,
                    DisplaySettings = publicComposition.DisplaySettings?.Settings is not null
                        ? new Dictionary<string, string>(publicComposition.DisplaySettings.Settings!, StringComparer.OrdinalIgnoreCase)
                        : null,
                    Nodes = nodes,
                };
        }
    }

    /// <summary>
    /// Resolves a public component to a block. A reference loads existing content; otherwise
    /// contentType must name an existing type, a new block of that type is created, and its
    /// properties are mapped in. With no properties, the new block is returned with whatever values
    /// the factory gives it.
    /// </summary>
    private async Task<BlockData?> MapComponentToInternalAsync(OperationContext context, ContentComponent component, string currentPath, string locale)
    {
        if (component.Reference is not null)
        {
            return LoadComponent(context, component.Reference, currentPath);
        }

        if (string.IsNullOrWhiteSpace(component.ContentType))
        {
            context.AddModelError("The 'contentType' property is required for inline components.", $"{currentPath}.component.contentType");
            return null;
        }

        var blockType = _contentTypeRepository.Load(component.ContentType);
        if (blockType is null)
        {
            context.AddModelError($"The specified content type '{component.ContentType}' does not exist.", $"{currentPath}.component.contentType");
            return null;
        }

        var internalBlock = _blockFactory.Create(blockType.GUID);
        if (component.Properties is null)
            return internalBlock!;
            
        // JSON mapping reports problems into the context instead of throwing, so a change in error
        // count is the only failure signal here.
        var errorsBefore = context.ErrorCount;
        var result = await _jsonPropertyMapper.FromJsonAsync(context, blockType.Name, component, $"{currentPath}.component");
        if (context.ErrorCount != errorsBefore)
        {
            return null;
        }

        // The caller's component object is overwritten with the mapped values before conversion,
        // so the incoming public model is changed in place.
        component.Properties = result.Properties;
        component.Binding = result.Binding;
        try
        {
            return _blockConverter.ToInternal(component, new PropertyMappingContext(currentPath, locale, SkipValidation.Both, new PropertyBlock<BlockData>(internalBlock!), _propertyDataMapper));
        }
        catch (InvalidModelException ivm)
        {
            // Conversion failures are merged into the context, so they appear with the other
            // path-tagged errors, and the method returns null.
            context.AddErrors(ivm.Errors);
        }

        return null;
    }

    private BlockData? LoadComponent(OperationContext context, ContentReference reference, string currentPath)
    {
        // Fails when the reference resolves to nothing or to content that is not a block, for
        // example a page.
        if (_contentRepository.GetContentVersion(reference) is not BlockData blockData)
        {
            context.AddModelError($"The content reference '{reference}' does not point to a valid component.", $"{currentPath}.component.reference");
            return null;
        }

        return blockData;
    }

    /// <summary>
    /// Produces a random GUID in the standard 36-character hyphenated form, e.g. "3f2b…-…"; ids are
    /// unique but not stable across separate requests.
    /// </summary>
    private string GenerateNodeId()
    {
        return Guid.NewGuid().ToString();
    }
}
