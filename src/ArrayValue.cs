/*
 * Holds an array under kind number 9.
 */
using System;

/// <summary>
/// Holds an Array under kind code 9, with boxing and cloning that keep the element type.
/// </summary>
internal sealed class ArrayValue : ValueBase
{
    private Array value;

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = (Array)newValue;
    }

    public override int KindCode
    {
        get { return 9; }
    }

    public override ValueBase Clone()
    {
        ArrayValue copy = new ArrayValue();
        // Copies the reference only, so clone and original share one array.
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
