/*
 * Validates a model's data annotations recursively: the model itself, then every nested object of
 * the product's own types, the items of lists and the values of dictionaries. Error fields are JSON
 * paths such as "initialVersion.media.key", "steps[0].reviewers" or "properties['title']". Values
 * of the types given to the constructor are not descended into.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json.Serialization;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1;

/// <summary>
/// Excluded types match by assignability, so excluding a base class or interface also skips every
/// type derived from it.
/// </summary>
internal sealed class ModelValidator(IReadOnlyCollection<Type> excludedTypes)
{
    /// <summary>
    /// Excludes nothing.
    /// </summary>
    public static ModelValidator Default { get; } = new([]);

    public static bool TryValidate(object model, [NotNullWhen(false)] out List<ErrorDetail>? errors)
    {
        return Default.TryValidateModel(model, out errors);
    }

    /// <summary>
    /// A prefix of "initialVersion" turns an error on "title" into "initialVersion.title". Errors
    /// is null when the model is valid and a non-empty list when it is not.
    /// </summary>
    public bool TryValidateModel(object model, [NotNullWhen(false)] out List<ErrorDetail>? errors, ModelValidationContext? context = null)
    {
        var found = new List<ErrorDetail>();
        // The visited set compares by reference. A cycle therefore ends, and an instance reached
        // twice is validated and reported once, even for records that compare equal by value.
        Validate(model, context?.MemberPrefix ?? "", found, new HashSet<object>(ReferenceEqualityComparer.Instance));
        errors = found.Count > 0 ? found : null;
        return errors is null;
    }

    private void Validate(object model, string path, List<ErrorDetail> errors, HashSet<object> visited)
    {
        if (!visited.Add(model))
        {
            return;
        }

        var type = model.GetType();
        var results = new List<ValidationResult>();
        // This checks only the model's own properties and IValidatableObject. Nested objects are
        // reached through the property walk below.
        Validator.TryValidateObject(model, new ValidationContext(model), results, validateAllProperties: true);
        foreach (var result in results)
        {
            var members = result.MemberNames.ToList();
            // A result that names no member is reported at the model's own path, or with no field
            // for the root model.
            if (members.Count == 0)
            {
                errors.Add(new ErrorDetail { Detail = result.ErrorMessage, Field = path.Length > 0 ? path : null });
            }
            foreach (var member in members)
            {
                // A member name with no matching property keeps its name, with the first letter
                // made lower-case.
                errors.Add(new ErrorDetail { Detail = result.ErrorMessage, Field = Join(path, GetJsonName(type.GetProperty(member), member)) });
            }
        }

        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Indexers are skipped because reading them needs arguments.
            if (property.GetIndexParameters().Length > 0 || IsExcluded(property.PropertyType))
            {
                continue;
            }
            var value = property.GetValue(model);
            if (value is not null)
            {
                ValidateValue(value, Join(path, GetJsonName(property, property.Name)), errors, visited);
            }
        }
    }

    private void ValidateValue(object value, string path, List<ErrorDetail> errors, HashSet<object> visited)
    {
        // A string is enumerable as characters, so it is stopped before the list branch.
        if (value is string || IsExcluded(value.GetType()))
        {
            return;
        }
        // Dictionaries are checked before plain enumerables because they are enumerable too. Each
        // key is formatted into the path, as in "properties['title']".
        if (value is IDictionary dictionary)
        {
            foreach (DictionaryEntry entry in dictionary)
            {
                if (entry.Value is not null)
                {
                    ValidateValue(entry.Value, $"{path}['{entry.Key}']", errors, visited);
                }
            }
        }
        else if (value is IEnumerable items)
        {
            // The index counts null items as well, so "steps[2]" stays the item's position in the
            // list.
            var index = 0;
            foreach (var item in items)
            {
                if (item is not null)
                {
                    ValidateValue(item, $"{path}[{index}]", errors, visited);
                }
                index++;
            }
        }
        else if (IsOwnModel(value.GetType()))
        {
            Validate(value, path, errors, visited);
        }
    }

    private bool IsExcluded(Type type)
    {
        return excludedTypes.Any(excluded => excluded.IsAssignableFrom(type));
    }

    /// <summary>
    /// Only the product's own models are descended into, not framework or primitive values.
    /// </summary>
    private static bool IsOwnModel(Type type)
    {
        // A class counts as the product's own only when its namespace starts with "Dalnonix.". A
        // type with no namespace never counts.
        return type.IsClass && type.Namespace?.StartsWith("Dalnonix.", StringComparison.Ordinal) == true;
    }

    private static string GetJsonName(PropertyInfo? property, string name)
    {
        return property?.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? name.ToJsonPropertyNameFirstCharLowerCase();
    }

    private static string Join(string path, string member)
    {
        // "steps[0]" joined with "reviewers" gives "steps[0].reviewers". An empty path gives the
        // member alone.
        return path.Length > 0 ? $"{path}.{member}" : member;
    }
}
