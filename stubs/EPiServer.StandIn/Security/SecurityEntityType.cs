/*
 * Stand-in for the CMS framework: the kind of identity an access control entry names.
 */
namespace EPiServer.Security;

public enum SecurityEntityType
{
    User = 0,
    Role = 1,
    VisitorGroup = 2,
    Application = 3,
}
