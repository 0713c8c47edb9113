/*
 * A rich text property value, held as HTML. Two values are equal when their HTML is equal.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public record RichText(string? Html);
