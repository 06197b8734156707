/*
 * Holds a 64-bit unsigned number behind the common ValueBase interface and identifies itself as
 * kind 5. Values arrive either as boxed numbers through SetValue(object) or from another ValueBase
 * through Assign, which reads the source's kind code to pick the matching accessor and casts the
 * result to ulong.
 */
using System;

internal sealed class UnsignedLongValue : ValueBase
{
    private ulong value;

    public ulong GetValue()
    {
        return value;
    }

    public void SetValue(ulong newValue)
    {
        value = newValue;
    }

    public override object GetBoxedValue()
    {
        return GetValue();
    }

    /// <summary>
    /// Signed integers and floating types are cast, not converted, so no range check is made; a
    /// float or double loses its fractional part, e.g. 3.9 becomes 3. Other types go through
    /// Convert.ToUInt64, which throws OverflowException for negative or too-large values.
    /// </summary>
    public override void SetValue(object newValue)
    {
        if (newValue is short)
        {
            SetValue((ulong)(short)newValue);
            return;
        }
        if (newValue is int)
        {
            SetValue((ulong)(int)newValue);
            return;
        }
        if (newValue is long)
        {
            SetValue((ulong)(long)newValue);
            return;
        }
        if (newValue is float)
        {
            SetValue((ulong)(float)newValue);
            return;
        }
        if (newValue is double)
        {
            SetValue((ulong)(double)newValue);
            return;
        }
        SetValue(Convert.ToUInt64(newValue));
    }

    public override ValueBase Clone()
    {
        var copy = new UnsignedLongValue();
        copy.SetValue(value);
        // The clone carries the element type as well as the number.
        copy.SetElementType(GetElementType());
        return copy;
    }

    public override int KindCode
    {
        get { return 5; }
    }

    public override ValueBase Assign(ValueBase source)
    {
        // The element type is taken before the switch, so an unsupported source kind still changes
        // it before the exception is thrown.
        SetElementType(source.GetElementType());
        switch (source.KindCode)
        {
            case 3:
                // Kind 3 maps the boolean through Convert.ToByte, giving 0 or 1.
                SetValue((ulong)Convert.ToByte(((BoolValue)source).Value()));
                break;
            case 7:
                SetValue((ulong)((ByteValue)source).GetByte());
                break;
            case 20:
                SetValue((ulong)((Int16Value)source).Number());
                break;
            case 21:
                SetValue((ulong)((IntValue)source).Value());
                break;
            case 17:
                SetValue((ulong)((SByteValue)source).GetValue());
                break;
            case 18:
                SetValue((ulong)((UInt16Value)source).GetUnsigned());
                break;
            case 22:
                SetValue((ulong)((UInt32Value)source).GetValue());
                break;
            case 6:
                SetValue((ulong)((LongValue)source).GetValue());
                break;
            case 5:
                SetValue(((UnsignedLongValue)source).GetValue());
                break;
            case 12:
                SetValue(Convert.ToUInt64(((EnumValueBox)source).GetEnumValue()));
                break;
            case 16:
                SetValue(Convert.ToUInt64(((ReferenceValue)source).GetContent()));
                break;
            case 19:
                // Kind 19 passes through long before the cast to ulong.
                SetValue((ulong)(long)((NativeIntValue)source).Value());
                break;
            case 4:
                SetValue((ulong)((UIntPtrValue)source).GetValue());
                break;
            case 8:
                SetValue((ulong)((SingleValue)source).GetValue());
                break;
            case 2:
                SetValue((ulong)((DoubleValue)source).GetNumber());
                break;
            default:
                // Any kind not listed here is rejected.
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
