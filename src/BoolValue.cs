/*
 * Holds a bool under kind number 3.
 */
using System;

/// <summary>
/// Holds a bool under kind code 3; Value returns it unboxed, GetBoxedValue as an object.
/// </summary>
internal sealed class BoolValue : ValueBase
{
    private bool value;

    public bool Value()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        // Convert.ToBoolean turns null into false and parses "true" or "false" text; other text
        // throws FormatException.
        value = Convert.ToBoolean(newValue);
    }

    public override int KindCode
    {
        get { return 3; }
    }

    public override ValueBase Clone()
    {
        BoolValue copy = new BoolValue();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
