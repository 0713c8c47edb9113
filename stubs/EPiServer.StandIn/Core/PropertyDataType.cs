/*
 * Stand-in for the CMS framework: the storage kind of a property type, as reported by property
 * definition types.
 */
namespace EPiServer.Core;

public enum PropertyDataType
{
    Number = 0,
    FloatNumber = 1,
    PageType = 2,
    PageReference = 3,
    Date = 4,
    String = 5,
    LongString = 6,
    Category = 7,
    Boolean = 8,
    ContentReference = 9,
    Json = 10,
    Block = 11,
}
