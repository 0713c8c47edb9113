/*
 * Stand-in for the CMS framework: an experience, a page whose layout is a composition of sections
 * and components.
 */
namespace EPiServer.Core;

public class ExperienceData : PageData
{
}
