/*
 * How one property of a content type binding is filled: the source property it comes from and,
 * optionally, a nested binding.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public class PropertyMapping
{
    public string From { get; set; }

    public string? Binding { get; set; }
}
