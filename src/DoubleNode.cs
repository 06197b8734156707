/*
 * Holds a double under kind number 2.
 */
using System;

internal sealed class DoubleNode : ValueBase
{
    private double value;

    public double GetNumber()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = Convert.ToDouble(newValue);
    }

    public override int KindCode
    {
        get { return 2; }
    }

    public override ValueBase Clone()
    {
        DoubleNode copy = new DoubleNode();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
