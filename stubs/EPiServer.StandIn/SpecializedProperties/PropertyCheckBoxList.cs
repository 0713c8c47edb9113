/*
 * Stand-in for the CMS framework: a multiple-choice property whose options come from its settings.
 */
using EPiServer.Core;

namespace EPiServer.SpecializedProperties;

public class PropertyCheckBoxList : PropertyMultipleValue
{
}
