/*
 * Stand-in for the CMS framework: a store refused an operation; Parameters carries what stood in
 * the way (for example the items that still use what was to be deleted).
 */
namespace EPiServer.DataAbstraction;

public class DataAbstractionException : Exception
{
    public DataAbstractionException(string message, object? parameters = null)
        : base(message)
    {
        Parameters = parameters;
    }

    public object? Parameters { get; }
}
