/*
 * Holds an int under kind number 21.
 */
using System;

internal sealed class IntValue : ValueBase
{
    private int value;

    public int Value()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToInt32(newValue);
    }

    public override int KindCode
    {
        get { return 21; }
    }

    public override ValueBase Clone()
    {
        IntValue copy = new IntValue();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
