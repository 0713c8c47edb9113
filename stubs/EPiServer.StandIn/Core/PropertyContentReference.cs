/*
 * Stand-in for the CMS framework: a property referring to one content item, either by its content
 * link or, when the item cannot be resolved yet, by its GUID alone. Setting one clears the other.
 */
namespace EPiServer.Core;

public class PropertyContentReference : PropertyData
{
    private Guid? _guidValue;

    public ContentReference? ContentLink
    {
        get => (ContentReference?)base.Value;
        set
        {
            base.Value = value;
            if (!ContentReference.IsNullOrEmpty(value))
            {
                _guidValue = null;
            }
        }
    }

    /// <summary>The referenced item's GUID when only that is known; null when unset.</summary>
    public Guid? GuidValue
    {
        get => _guidValue;
        set
        {
            if (_guidValue != value)
            {
                IsModified = true;
            }
            _guidValue = value;
            if (value.HasValue)
            {
                base.Value = null;
            }
        }
    }

    /// <summary>The content link; an empty reference when only a GUID is held.</summary>
    public override object? Value
    {
        get => base.Value ?? (_guidValue.HasValue ? ContentReference.EmptyReference : null);
        set => ContentLink = (ContentReference?)value;
    }

    public override bool IsNull => ContentReference.IsNullOrEmpty(ContentLink) && !_guidValue.HasValue;

    public override void Clear()
    {
        GuidValue = null;
        ContentLink = null;
    }

    public override Type PropertyValueType => typeof(ContentReference);
}
