/*
 * Abstract value holder that records a runtime Type next to abstract get, set and comparison
 * operations for subclasses to implement.
 */
using System;

internal abstract class TypedValue : UnsupportedValue
{
    private Type valueType;
    public abstract object GetValue();
    public abstract void SetTargetValue(object value);
    public abstract bool IsSameAs(TypedValue other);
    protected TypedValue()
    {
    }

    public Type GetValueType()
    {
        return valueType;
    }

    public void SetValueType(Type type)
    {
        valueType = type;
    }
}
