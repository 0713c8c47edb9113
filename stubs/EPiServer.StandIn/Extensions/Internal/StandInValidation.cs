/*
 * Stand-in for the CMS framework: builds the data-annotations ValidationException the stand-in's
 * stores throw. The first error is the exception's ValidationResult; all of them, in order, are
 * its Value as a list of ValidationResult.
 */
using System.ComponentModel.DataAnnotations;

namespace EPiServer.Extensions.Internal;

internal static class StandInValidation
{
    public static void ThrowIfAny(List<ValidationResult> errors)
    {
        if (errors.Count > 0)
            throw new ValidationException(errors[0], null, errors);
    }
}
