/*
 * Holds a UIntPtr under kind number 4. UIntPtr is not IConvertible, so one is stored as is and
 * other values go through Convert.ToUInt64.
 */
using System;

internal sealed class UIntPtrValue : ValueBase
{
    private UIntPtr value;

    public UIntPtr GetValue()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = newValue is UIntPtr ? (UIntPtr)newValue : new UIntPtr(Convert.ToUInt64(newValue));
    }

    public override int KindCode
    {
        get { return 4; }
    }

    public override ValueBase Clone()
    {
        UIntPtrValue copy = new UIntPtrValue();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
