/*
 * Decorates MVC's object model validator in the API container. Instance is the factory handed to
 * Intercept: it wraps the registered validator, and the wrapper passes every validation on to it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;

namespace Dalnonix.Cms.Service.V1.ModelBinding.Validation;

internal sealed class ObjectValidatorDecorator(IObjectModelValidator inner) : IObjectModelValidator
{
    public static Func<IServiceProvider, IObjectModelValidator, IObjectModelValidator> Instance { get; }
        = (_, validator) => new ObjectValidatorDecorator(validator);

    public void Validate(ActionContext actionContext, ValidationStateDictionary? validationState, string prefix, object? model)
        => inner.Validate(actionContext, validationState, prefix, model);
}
