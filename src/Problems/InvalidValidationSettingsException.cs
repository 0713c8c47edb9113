/*
 * Declares an InvalidOperationException subtype that signals invalid validation settings, carrying
 * a message and an optional inner exception.
 */
namespace Dalnonix.Cms.Service.V1.Content.Problems;

internal sealed class InvalidValidationSettingsException : InvalidOperationException
{
    public InvalidValidationSettingsException()
    {
    }

    public InvalidValidationSettingsException(string message)
        : base(message)
    {
    }

    public InvalidValidationSettingsException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
