/*
 * Stand-in for the CMS framework: an application (site) the CMS serves, named by a unique key,
 * with its save stamps.
 */
namespace EPiServer.Applications;

public abstract class Application
{
    protected Application(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public string? DisplayName { get; set; }

    public string? Source { get; }

    public DateTime Created { get; set; }

    public string? CreatedBy { get; set; }

    public DateTime Saved { get; set; }

    public string? SavedBy { get; set; }

    /// <summary>
    /// A copy of the same runtime type whose lists can change without touching this instance.
    /// </summary>
    public virtual Application CreateWritableClone() => (Application)MemberwiseClone();
}
