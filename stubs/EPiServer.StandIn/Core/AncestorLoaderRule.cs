/*
 * Stand-in for the CMS framework: how the ancestor loader treats ancestors that cannot be loaded.
 */
namespace EPiServer.Core;

public enum AncestorLoaderRule
{
    /// <summary>Missing ancestors are left out of the result.</summary>
    SkipMissing,
}
