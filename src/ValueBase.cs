using System;

internal abstract class ValueBase
{
    private Type elementType;

    public abstract void SetValue(object value);

    public abstract ValueBase Assign(ValueBase other);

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
