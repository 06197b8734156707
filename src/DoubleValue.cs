/*
 * Holds a double under kind number 2.
 */
using System;

internal sealed class DoubleValue : ValueBase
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
        DoubleValue copy = new DoubleValue();
        copy.value = value;
        // The element type is copied along with the number, so the clone matches in both.
        copy.SetElementType(GetElementType());
        return copy;
    }
}
