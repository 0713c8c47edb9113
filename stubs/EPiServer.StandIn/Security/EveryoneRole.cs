/*
 * Stand-in for the CMS framework: the virtual role every principal belongs to.
 */
namespace EPiServer.Security;

public static class EveryoneRole
{
    public const string RoleName = "Everyone";
}
