/*
 * Holds a short under kind number 20.
 */
using System;

internal sealed class Int16Value : ValueBase
{
    private short value;

    public short Number()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToInt16(newValue);
    }

    public override int KindCode
    {
        get { return 20; }
    }

    public override ValueBase Clone()
    {
        Int16Value copy = new Int16Value();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
