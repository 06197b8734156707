/*
 * Holds a ushort under kind number 18; AdapterFactory gives it UInt16 values.
 */
using System;

/// <summary>
/// UInt16Value: a ushort value whose KindCode is 18; GetBoxedValue boxes it as a ushort, and Clone
/// also copies the element type.
/// </summary>
internal sealed class UInt16Value : ValueBase
{
    private ushort value;

    public ushort GetUnsigned()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        // Convert.ToUInt16 turns null into 0 and rounds a double to even (2.5 gives 2). It throws
        // OverflowException outside 0 to 65535, for example for 70000, and the old value then
        // stays.
        value = Convert.ToUInt16(newValue);
    }

    public override int KindCode
    {
        get { return 18; }
    }

    public override ValueBase Clone()
    {
        UInt16Value copy = new UInt16Value();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
