/*
 * Turns a validation request into a response: if validation never ran, the recorded problem is
 * returned; otherwise a 200 carries the collected errors.
 */
using System.Net.Mime;
using Microsoft.AspNetCore.Mvc;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content;

internal sealed class ContentValidateCommandContext : NewContentCommandContext<ContentValidationResult>
{
    public bool Evaluated { get; set; }

    public override IActionResult ToActionResult()
    {
        // Not evaluated means an earlier step stopped the request.
        if (!Evaluated)
        {
            return CreateProblemResult();
        }

        ContentValidationResult result = ContentValidationResultFactory.Create(this);
        return new OkObjectResult(result);
    }
}
