/*
 * Stand-in for the CMS framework: the base class of every property value a content item or block
 * holds. The value lives in Value; typed accessors of the subclasses read and write it. Setting a
 * different value marks the property modified, and CreateWritableClone gives a deep copy.
 */
namespace EPiServer.Core;

public abstract class PropertyData
{
    private object? _value;

    /// <summary>The property's name, unique within its collection (matched ignoring case).</summary>
    public string Name { get; set; } = string.Empty;

    public virtual object? Value
    {
        get => _value;
        set
        {
            if (!Equals(_value, value))
            {
                IsModified = true;
            }
            _value = value;
        }
    }

    public virtual bool IsNull => Value is null;

    public bool IsModified { get; set; }

    /// <summary>True when the value is taken from elsewhere (e.g. a shared block) and is not stored on this item.</summary>
    public bool IsMerged { get; set; }

    /// <summary>True for built-in properties of the item itself (name, dates and the like), not content-type properties.</summary>
    public bool IsMetaData { get; set; }

    public bool IsLanguageSpecific { get; set; }

    public int PropertyDefinitionID { get; set; }

    public abstract Type PropertyValueType { get; }

    public virtual void Clear() => Value = null;

    public virtual object? SaveData() => Value;

    public virtual void LoadData(object? value) => Value = value;

    public virtual PropertyData CreateWritableClone()
    {
        var clone = (PropertyData)MemberwiseClone();
        clone._value = CloneValue(_value);
        return clone;
    }

    /// <summary>Copies a stored value for a clone; immutable values are shared.</summary>
    protected virtual object? CloneValue(object? value) => PropertyValueCloner.Clone(value);
}
