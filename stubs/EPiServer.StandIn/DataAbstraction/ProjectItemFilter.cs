/*
 * Stand-in for the CMS framework: narrows the items a project lists; callers pass none, so every
 * item of the project is listed.
 */
namespace EPiServer.DataAbstraction;

public class ProjectItemFilter
{
}
