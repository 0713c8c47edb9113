namespace Dalnonix.Cms.Service.V1.Content.Problems;

/// <summary>
/// Represents an exception that is thrown when access to a resource is denied.
/// </summary>
public sealed class AccessDeniedException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AccessDeniedException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public AccessDeniedException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccessDeniedException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public AccessDeniedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
