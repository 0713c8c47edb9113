/*
 * Base of every command context: the key of the resource, the result, the client's response
 * preference and the validation of models. ToActionResult answers with the recorded problem or
 * errors, and otherwise with the default result: 200 with the result, or 204 when there is no
 * result or the client prefers a minimal response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1;

internal abstract class CommandContext<TResult> : OperationContext
    where TResult : class
{
    /// <summary>
    /// Key of the resource; settable, as facades fill it in once a key is generated.
    /// </summary>
    public string? Key { get; set; }

    public TResult? Result { get; set; }

    public ResponsePreference? Prefer { get; init; }

    /// <summary>
    /// True unless the client asked for a minimal response.
    /// </summary>
    public bool ReturnRepresentation => Prefer?.Return != ReturnPreference.Minimal;

    /// <summary>
    /// Extra request values handed over by the controller, by name.
    /// </summary>
    public IDictionary<string, object?> Items { get; } = new Dictionary<string, object?>();

    protected virtual ModelValidator Validator => ModelValidator.Default;

    /// <summary>
    /// The item stored under the key, or the default when there is none.
    /// </summary>
    public TItem GetItem<TItem>(string key)
    {
        return Items.TryGetValue(key, out var value) && value is TItem item ? item : default!;
    }

    public void ConflictingResource(string detail)
    {
        Problem("ConflictingResource", detail, StatusCodes.Status409Conflict);
    }

    public virtual IActionResult ToActionResult()
    {
        return TryGetProblem(out _, out _, out _) ? CreateProblemResult() : CreateDefaultResult();
    }

    protected virtual IActionResult CreateDefaultResult()
    {
        if (Result is null || !ReturnRepresentation)
        {
            return new NoContentResult();
        }
        return new SuccessCommandResult(Result) { PreferenceApplied = Prefer };
    }

    /// <summary>
    /// Validates the model's annotations and records its errors. False when the context holds any
    /// error or problem, including those recorded before this call.
    /// </summary>
    protected bool ValidateModel(object model)
    {
        if (!Validator.TryValidateModel(model, out var errors))
        {
            AddErrors(errors);
        }
        return !HasProblems;
    }

    protected virtual bool ValidateModel(TResult model)
    {
        return ValidateModel((object)model);
    }
}
