/*
 * Holds a long under kind number 6 and converts other ValueBase values into it. SetValue(object)
 * and Assign each choose a conversion from the incoming type or KindCode, and Clone copies the value
 * and the element type.
 */
using System;

internal sealed class LongValue : ValueBase
{
    private long longValue;

    public LongValue()
    {
    }

    public long GetValue()
    {
        return longValue;
    }

    public void SetValue(long value)
    {
        longValue = value;
    }

    public override object GetBoxedValue()
    {
        return GetValue();
    }

    // Unsigned and floating-point inputs are cast rather than passed to Convert.ToInt64, which
    // would round to even and throw on overflow. In an unchecked context ulong wraps, so
    // ulong.MaxValue becomes -1, and floats truncate toward zero, so 3.5 gives 3 where
    // Convert.ToInt64 gives 4.
    public override void SetValue(object value)
    {
        if (value is ulong)
        {
            SetValue((long)((ulong)value));
            return;
        }

        if (value is float)
        {
            SetValue((long)((float)value));
            return;
        }

        if (value is double)
        {
            SetValue((long)((double)value));
            return;
        }

        // Everything else goes through Convert.ToInt64, which parses numeric strings and
        // throws on values it cannot represent.
        SetValue(Convert.ToInt64(value));
    }

    public override ValueBase Clone()
    {
        LongValue copy = new LongValue();
        copy.SetValue(longValue);
        copy.SetElementType(GetElementType());
        return copy;
    }

    public override int KindCode
    {
        get
        {
            return 6;
        }
    }

    public override ValueBase Assign(ValueBase other)
    {
        // The element type is copied before the kind is checked, so an unsupported kind throws
        // after it has changed.
        SetElementType(other.GetElementType());
        switch (other.KindCode)
        {
            case 3:
                {
                    // The value goes through Convert.ToByte before being widened.
                    SetValue((long)Convert.ToByte(((BoolValue)other).Value()));
                    break;
                }

            case 7:
                {
                    SetValue((long)((ByteValue)other).GetByte());
                    break;
                }

            case 20:
                {
                    SetValue((long)((Int16Value)other).Number());
                    break;
                }

            case 21:
                {
                    SetValue((long)((IntValue)other).Value());
                    break;
                }

            case 17:
                {
                    SetValue((long)((SByteValue)other).GetValue());
                    break;
                }

            case 18:
                {
                    SetValue((long)((UInt16Value)other).GetUnsigned());
                    break;
                }

            case 22:
                {
                    SetValue((long)((UInt32Value)other).GetValue());
                    break;
                }

            case 6:
                {
                    SetValue(((LongValue)other).GetValue());
                    break;
                }

            case 5:
                {
                    // In an unchecked context, values above long.MaxValue wrap to negative; kind 4
                    // goes through ulong in the same way.
                    SetValue((long)((UnsignedLongValue)other).GetValue());
                    break;
                }

            case 12:
                {
                    SetValue(Convert.ToInt64(((EnumValueBox)other).GetEnumValue()));
                    break;
                }

            case 16:
                {
                    SetValue(Convert.ToInt64(((ReferenceValue)other).GetContent()));
                    break;
                }

            case 19:
                {
                    SetValue((long)((NativeIntValue)other).Value());
                    break;
                }

            case 4:
                {
                    SetValue((long)(ulong)((UIntPtrValue)other).GetValue());
                    break;
                }

            case 8:
                {
                    // Kinds 8 and 2 truncate toward zero, so -2.7 becomes -2. In an unchecked
                    // context, NaN or out-of-range values give an unspecified result rather than
                    // an exception.
                    SetValue((long)((SingleValue)other).GetValue());
                    break;
                }

            case 2:
                {
                    SetValue((long)((DoubleValue)other).GetNumber());
                    break;
                }

            default:
                {
                    throw new ArgumentOutOfRangeException();
                }
        }

        return this;
    }
}
