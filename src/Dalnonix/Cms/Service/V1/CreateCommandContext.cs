/*
 * Context for creating a resource from the request body. It validates the input, and on success
 * answers 201 with an absolute Location to the Get action for the created key, carrying the
 * resource only when the client wants a representation.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1;

internal class CreateCommandContext<T> : CommandContext<T>
    where T : class
{
    public required T Input { get; init; }

    public SkipValidation SkipValidation { get; init; }

    /// <summary>
    /// Validates Input; false when it is invalid or the context already holds problems.
    /// </summary>
    public bool ValidateModel()
    {
        return ValidateModel(Input);
    }

    protected override IActionResult CreateDefaultResult()
    {
        var key = ResourceProperty.Get<string>(Result, "Key") ?? ResourceProperty.Get<string>(Input, "Key") ?? Key;
        return new CreatedCommandResult("Get", new { Key = key }, ReturnRepresentation ? Result : null)
        {
            PreferenceApplied = Prefer
        };
    }
}
