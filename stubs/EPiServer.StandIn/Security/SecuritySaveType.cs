/*
 * Stand-in for the CMS framework: how a saved security descriptor is applied; Replace swaps the
 * stored entries for the given ones.
 */
namespace EPiServer.Security;

public enum SecuritySaveType
{
    Replace = 0,
}
