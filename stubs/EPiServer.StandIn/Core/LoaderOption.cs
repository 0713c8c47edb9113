/*
 * Stand-in for the CMS framework: one option of how content is loaded.
 */
namespace EPiServer.Core;

public abstract class LoaderOption
{
}
