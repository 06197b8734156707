/*
 * Holds an IntPtr under kind number 19. IntPtr is not IConvertible, so one is stored as is and
 * other values go through Convert.ToInt64.
 */
using System;

internal sealed class NativeIntValue : ValueBase
{
    private IntPtr value;

    public IntPtr Value()
    {
        return value;
    }

    public override object GetBoxedValue()
    {
        return value;
    }

    public override void SetValue(object newValue)
    {
        value = newValue is IntPtr ? (IntPtr)newValue : new IntPtr(Convert.ToInt64(newValue));
    }

    public override int KindCode
    {
        get { return 19; }
    }

    public override ValueBase Clone()
    {
        NativeIntValue copy = new NativeIntValue();
        copy.value = value;
        copy.SetElementType(GetElementType());
        return copy;
    }
}
