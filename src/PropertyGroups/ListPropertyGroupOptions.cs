/*
 * Adds no members to ListOptions and gives property group listing a type of its own.
 */
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.PropertyGroups;

internal partial record ListPropertyGroupOptions : ListOptions
{
}
