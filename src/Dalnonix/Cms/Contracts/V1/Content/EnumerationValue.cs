/*
 * One allowed value of an enumerated property, with the name shown for it.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public record EnumerationValue(object Value, string? DisplayName);
