/*
 * Stand-in for the CMS framework: a tab (property group) that properties of content types are
 * placed on. The tab store assigns ID on the first save; system tabs come with the store.
 */
namespace EPiServer.DataAbstraction;

public class TabDefinition
{
    public int ID { get; internal set; }

    public string Name { get; set; }

    public string? DisplayName { get; set; }

    public int SortIndex { get; set; }

    public DateTime? Created { get; internal set; }

    public string? CreatedBy { get; internal set; }

    public DateTime? Saved { get; internal set; }

    public string? SavedBy { get; internal set; }

    public bool IsSystemTab { get; internal set; }

    public TabDefinition CreateWritableClone() => (TabDefinition)MemberwiseClone();
}
