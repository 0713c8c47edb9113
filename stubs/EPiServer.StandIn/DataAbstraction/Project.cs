/*
 * Stand-in for the CMS framework: a project (changeset) that groups content versions, keyed by its
 * alias. Instances from the repository are copies; saving one stores its values.
 */
namespace EPiServer.DataAbstraction;

public class Project
{
    public Project(string alias)
    {
        Alias = alias;
    }

    /// <summary>
    /// 0 until the project is saved.
    /// </summary>
    public int ID { get; internal set; }

    public string? Alias { get; }

    public string? Name { get; set; }

    public string? Source { get; set; }

    public DateTime Created { get; internal set; }

    public string? CreatedBy { get; internal set; }

    public DateTime Saved { get; internal set; }

    public string? SavedBy { get; internal set; }

    public Project CreateWritableClone() => (Project)MemberwiseClone();
}
