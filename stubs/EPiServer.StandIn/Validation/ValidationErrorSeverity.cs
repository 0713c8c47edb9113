/*
 * Stand-in for the CMS framework: how serious a validation finding is, least serious first.
 */
namespace EPiServer.Validation;

public enum ValidationErrorSeverity
{
    Error,
}
