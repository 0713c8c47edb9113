/*
 * Stand-in for the CMS framework: stores the tabs (property groups) of content type properties.
 */
namespace EPiServer.DataAbstraction;

public interface ITabDefinitionRepository
{
    /// <summary>The tab with the name, ignoring case, or null.</summary>
    TabDefinition? Load(string name);

    IEnumerable<TabDefinition> List();

    /// <summary>A tab with ID 0 is added; any other replaces the stored tab with its ID.</summary>
    void Save(TabDefinition tabDefinition);

    void Delete(string name);
}
