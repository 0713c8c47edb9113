/*
 * Stand-in for the CMS framework: a property value in its stored (database record) form.
 */
namespace EPiServer.DataAccess.Internal;

public class PropertyDataRecord
{
    public string? LongString { get; set; }
}
