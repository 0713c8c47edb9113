/*
 * Stand-in for the CMS framework: which child content types an availability setting allows.
 */
namespace EPiServer.DataAbstraction;

public enum Availability
{
    /// <summary>Not set: allows every type unless names are listed.</summary>
    Undefined,
    All,
    None,
    Specific,
}
