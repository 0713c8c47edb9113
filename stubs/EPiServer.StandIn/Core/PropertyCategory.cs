/*
 * Stand-in for the CMS framework: a property holding a list of category IDs; empty counts as null.
 */
namespace EPiServer.Core;

public class PropertyCategory : PropertyData
{
    public CategoryList? Category
    {
        get => (CategoryList?)Value;
        set => Value = value;
    }

    public override bool IsNull => Category is null || !Category.Any();

    public override Type PropertyValueType => typeof(CategoryList);
}
