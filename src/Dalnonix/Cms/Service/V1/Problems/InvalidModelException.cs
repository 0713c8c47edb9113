/*
 * Thrown when a value of the request model cannot be used. It carries one error for the message
 * and the field key; when it escapes to the API pipeline it becomes a 400 problem with that error.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

public class InvalidModelException : Exception
{
    public InvalidModelException(string message, string? key = null, Exception? inner = null)
        : base(message, inner)
    {
        Errors = [new ErrorDetail { Detail = message, Field = key }];
    }

    public IReadOnlyList<ErrorDetail> Errors { get; }

    /// <summary>
    /// The model the error concerns, when the thrower knows it.
    /// </summary>
    public object? Model { get; init; }
}
