/*
 * Decorates MVC's object model validator in the API container. Instance is the factory handed to
 * Intercept: it wraps the registered validator, and the wrapper passes every validation on to it
 * except that of a model bound to an action parameter marked [ValidateNever], which MVC would
 * otherwise validate at the top level; those models are validated by their command contexts.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;

namespace Dalnonix.Cms.Service.V1.ModelBinding.Validation;

internal sealed class ObjectValidatorDecorator(IObjectModelValidator inner) : IObjectModelValidator
{
    public static Func<IServiceProvider, IObjectModelValidator, IObjectModelValidator> Instance { get; }
        = (_, validator) => new ObjectValidatorDecorator(validator);

    public void Validate(ActionContext actionContext, ValidationStateDictionary? validationState, string prefix, object? model)
    {
        if (model is not null && IsValidateNeverParameter(actionContext, model))
        {
            return;
        }

        inner.Validate(actionContext, validationState, prefix, model);
    }

    private static bool IsValidateNeverParameter(ActionContext actionContext, object model) =>
        actionContext.ActionDescriptor.Parameters
            .OfType<ControllerParameterDescriptor>()
            .Any(p => p.ParameterInfo.GetCustomAttribute<ValidateNeverAttribute>() is not null
                && p.ParameterType.IsInstanceOfType(model));
}
