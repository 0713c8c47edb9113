/*
 * Stand-in for the CMS framework: a small cache of values for the current call flow (the async
 * context); setting a key to null removes it.
 */
namespace EPiServer.Framework;

public class ContextCache
{
    private readonly AsyncLocal<Dictionary<string, object>?> _values = new();

    public object? this[string key]
    {
        get => _values.Value?.GetValueOrDefault(key);
        set
        {
            if (value is null)
            {
                _values.Value?.Remove(key);
                return;
            }

            (_values.Value ??= new Dictionary<string, object>())[key] = value;
        }
    }
}
