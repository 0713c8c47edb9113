/*
 * Stand-in for the CMS framework: allowed or restricted types name unknown content types. Key
 * names the list ("AllowedTypes" or "RestrictedTypes") and InvalidContentTypes the unknown names;
 * when both lists are wrong, Data holds a message per list name instead.
 */
namespace EPiServer.Validation;

public class AllowedTypesValidationSettingsException : Exception
{
    public AllowedTypesValidationSettingsException(string message, string? key = null, IList<string>? invalidContentTypes = null)
        : base(message)
    {
        Key = key;
        InvalidContentTypes = invalidContentTypes;
    }

    public string? Key { get; }

    public IList<string>? InvalidContentTypes { get; }
}
