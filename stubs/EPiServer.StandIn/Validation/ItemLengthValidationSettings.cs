/*
 * Stand-in for the CMS framework: a validation rule on the length of each text item of a list.
 */
namespace EPiServer.Validation;

public class ItemLengthValidationSettings : LengthValidationSettings
{
}
