/*
 * Base for value boxes that each hold one value of a fixed kind. Subclasses convert incoming
 * objects in SetValue, expose the value boxed, report a KindCode and clone themselves, while this
 * class keeps the element type that Assign copies.
 */
using System;

internal abstract class ValueBase
{
    private Type elementType;

    public abstract void SetValue(object value);

    /// <summary>
    /// Takes the other box's value through SetValue(object), so the box's own conversions apply.
    /// </summary>
    public virtual ValueBase Assign(ValueBase other)
    {
        SetElementType(other.GetElementType());
        SetValue(other.GetBoxedValue());
        return this;
    }

    public abstract ValueBase Clone();

    public abstract object GetBoxedValue();

    public abstract int KindCode { get; }

    protected ValueBase()
    {
    }

    public virtual bool IsEmpty()
    {
        return false;
    }

    public Type GetElementType()
    {
        return elementType;
    }

    public void SetElementType(Type value)
    {
        elementType = value;
    }
}
