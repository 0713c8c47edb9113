/*
 * The return preference of the Prefer header: a minimal response without body, or the resource's
 * representation.
 */
namespace Dalnonix.Cms.Service.V1;

internal enum ReturnPreference
{
    Minimal,
    Representation,
}
