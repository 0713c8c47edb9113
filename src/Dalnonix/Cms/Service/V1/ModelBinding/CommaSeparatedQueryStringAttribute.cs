/*
 * Lets the named query keys carry comma-separated lists: for the marked action, "?x=a,b" binds like
 * "?x=a&x=b". Names match case-insensitively, also as the last part of a prefixed key
 * ("options.sources"); repeated keys keep working. Other keys bind unchanged.
 */
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

/// <summary>
/// With AllowMultiple false, a target carries one list of names. On a class the filter applies to
/// the class's actions, so splitting covers every action of the controller.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
public sealed class CommaSeparatedQueryStringAttribute : Attribute, IResourceFilter
{
    private readonly string[] _names;

    /// <summary>
    /// An empty list leaves every value as it is. The query provider is still swapped for the
    /// splitting one.
    /// </summary>
    public CommaSeparatedQueryStringAttribute(params string[] names)
    {
        _names = names;
    }

    public void OnResourceExecuting(ResourceExecutingContext context)
    {
        var factories = context.ValueProviderFactories;
        for (var i = 0; i < factories.Count; i++)
        {
            // The splitting factory takes the default query factory's place at the same index, so
            // query values keep their position in the order in which value providers are asked.
            if (factories[i] is QueryStringValueProviderFactory)
            {
                factories[i] = new SplittingQueryStringValueProviderFactory(_names);
            }
        }
    }

    public void OnResourceExecuted(ResourceExecutedContext context)
    {
    }

    private sealed class SplittingQueryStringValueProviderFactory(string[] names) : IValueProviderFactory
    {
        public Task CreateValueProviderAsync(ValueProviderFactoryContext context)
        {
            var query = context.ActionContext.HttpContext.Request.Query;
            // An empty query adds no value provider at all.
            if (query.Count > 0)
            {
                var values = new Dictionary<string, StringValues>(StringComparer.OrdinalIgnoreCase);
                foreach (var (key, value) in query)
                {
                    // With names ["sources"], the key "options.sources" with values ["a,b", "c"]
                    // becomes ["a", "b", "c"]. Keys that are not named keep their values as they
                    // came.
                    values[key] = IsNamed(key) ? Split(value) : value;
                }
                // Values are parsed with the invariant culture, so a number such as "1.5" reads
                // the same whatever the server culture.
                context.ValueProviders.Add(new QueryStringValueProvider(BindingSource.Query, new QueryCollection(values), CultureInfo.InvariantCulture));
            }
            return Task.CompletedTask;
        }

        private bool IsNamed(string key)
            => names.Any(name => key.Equals(name, StringComparison.OrdinalIgnoreCase)
                || key.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Each value is split on commas, and entries are trimmed, with empty ones dropped: "a, ,b"
        /// gives ["a", "b"]. A null value counts as empty, so a key with only empty entries ends
        /// with no values.
        /// </summary>
        private static StringValues Split(StringValues values)
            => new(values.SelectMany(v => (v ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToArray());
    }
}
