/*
 * The client's preferences from the Prefer request header (RFC 7240). Only the return preference
 * is read: return=minimal asks for no body, return=representation for the resource. Bound by its
 * own binder, so a request without the header still gets an instance.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Dalnonix.Cms.Service.V1;

[ModelBinder(typeof(ResponsePreferenceModelBinder))]
internal sealed class ResponsePreference
{
    public ReturnPreference? Return { get; set; }

    /// <summary>
    /// Reads the return preference from Prefer header values such as "return=minimal" or
    /// "respond-async, return=representation; ...".
    /// </summary>
    public static ResponsePreference Parse(IEnumerable<string?> headerValues)
    {
        var preference = new ResponsePreference();
        foreach (var item in headerValues.SelectMany(v => (v ?? "").Split(',')))
        {
            var token = item.Split(';')[0].Split('=', 2);
            if (token.Length == 2 && token[0].Trim().Equals("return", StringComparison.OrdinalIgnoreCase))
            {
                var value = token[1].Trim().Trim('"');
                if (value.Equals("minimal", StringComparison.OrdinalIgnoreCase))
                {
                    preference.Return = ReturnPreference.Minimal;
                }
                else if (value.Equals("representation", StringComparison.OrdinalIgnoreCase))
                {
                    preference.Return = ReturnPreference.Representation;
                }
            }
        }
        return preference;
    }
}

internal sealed class ResponsePreferenceModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var values = bindingContext.HttpContext.Request.Headers["Prefer"];
        bindingContext.Result = ModelBindingResult.Success(ResponsePreference.Parse(values));
        return Task.CompletedTask;
    }
}
