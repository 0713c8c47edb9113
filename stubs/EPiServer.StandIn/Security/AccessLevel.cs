/*
 * Stand-in for the CMS framework: the access rights an access control entry grants, as flags.
 * FullAccess combines the six rights; Undefined marks a value that names no right.
 */
namespace EPiServer.Security;

[Flags]
public enum AccessLevel
{
    NoAccess = 0,
    Read = 1,
    Create = 2,
    Edit = 4,
    Delete = 8,
    Publish = 16,
    Administer = 32,
    FullAccess = Read | Create | Edit | Delete | Publish | Administer,
    Undefined = 0x40000000,
}
