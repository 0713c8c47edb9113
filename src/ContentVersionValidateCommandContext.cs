/*
 * Validates a proposed new version without saving it. Unless validation ran, the recorded problem
 * is returned; otherwise a 200 lists the errors.
 */
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentVersionValidateCommandContext : NewContentVersionCommandContext<ContentValidationResult>
{
    public bool Evaluated { get; set; }

    public override IActionResult ToActionResult()
    {
        // Not evaluated means an earlier step such as a system-key check stopped the request.
        if(!Evaluated)
        {
            return CreateProblemResult();
        }

        ContentValidationResult result = ContentValidationResultFactory.Create(this);
        return new OkObjectResult(result);
    }
}
