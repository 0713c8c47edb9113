/*
 * Stand-in for the CMS framework: a part of a semantic version number.
 */
namespace EPiServer.DataAbstraction;

public enum VersionComponent
{
    Minor,
}
