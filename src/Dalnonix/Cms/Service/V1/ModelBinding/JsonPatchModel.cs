/*
 * A JSON merge patch (RFC 7396) for a resource of type T, bound from an
 * application/merge-patch+json body. Binding keeps the raw JSON object; ApplyTo serializes the
 * target with the contract JSON options, merges the patch into it (objects merge member by member,
 * null removes a member, any other value replaces it) and hands back a new instance, so the
 * original stays unchanged. A patch value of the wrong type becomes an InvalidModelException.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Dalnonix.Cms.Service.V1.Content;
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.ModelBinding;

[JsonConverter(typeof(JsonPatchModelJsonConverterFactory))]
public sealed class JsonPatchModel<T>
    where T : class
{
    private readonly JsonObject _patch;

    internal JsonPatchModel(JsonObject patch)
    {
        _patch = patch;
    }

    /// <summary>
    /// Replaces <paramref name="target"/> with a new, patched instance.
    /// </summary>
    public void ApplyTo(ref T target)
    {
        var options = ContentSerialization.Options;
        var document = JsonSerializer.SerializeToNode(target, options)!.AsObject();
        Merge(document, _patch);
        try
        {
            target = document.Deserialize<T>(options)!;
        }
        catch (JsonException ex)
        {
            throw new InvalidModelException(
                InvalidModelStateErrorProcessor.ReplaceConversionErrorMessages(ex.Message),
                InvalidModelStateErrorProcessor.NormalizeErrorKey(ex.Path ?? string.Empty),
                ex);
        }
    }

    private static void Merge(JsonObject target, JsonObject patch)
    {
        foreach (var (name, value) in patch)
        {
            if (value is null)
            {
                target.Remove(name);
            }
            else if (value is JsonObject patchObject && target[name] is JsonObject targetObject)
            {
                Merge(targetObject, patchObject);
            }
            else if (value is JsonObject newObject)
            {
                var created = new JsonObject();
                Merge(created, newObject);
                target[name] = created;
            }
            else
            {
                target[name] = value.DeepClone();
            }
        }
    }
}
