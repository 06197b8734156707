/*
 * Holds a signed byte in the ValueBase hierarchy and reports code 17 from KindCode.
 * SetValue(object) narrows a boxed number according to its runtime type. Assign switches on the
 * other box's code, casts that box to the paired class and narrows its number to sbyte.
 */
using System;

internal sealed class SByteValue : ValueBase
{
    private sbyte value;

    public sbyte GetValue()
    {
        return value;
    }

    public void SetValue(sbyte newValue)
    {
        value = newValue;
    }

    public override object GetBoxedValue()
    {
        return GetValue();
    }

    public override void SetValue(object newValue)
    {
        // Each type is tested exactly because a boxed value must be unboxed as its own type;
        // casting a boxed int straight to sbyte throws InvalidCastException.
        if (newValue is byte)
        {
            SetValue((sbyte)(byte)newValue);
            return;
        }
        if (newValue is short)
        {
            SetValue((sbyte)(short)newValue);
            return;
        }
        if (newValue is int)
        {
            // These casts do no range check unless compiled as checked. Unchecked, the int 200
            // becomes -56, where Convert.ToSByte would throw OverflowException.
            SetValue((sbyte)(int)newValue);
            return;
        }
        if (newValue is long)
        {
            SetValue((sbyte)(long)newValue);
            return;
        }
        if (newValue is ushort)
        {
            SetValue((sbyte)(ushort)newValue);
            return;
        }
        if (newValue is uint)
        {
            SetValue((sbyte)(uint)newValue);
            return;
        }
        if (newValue is ulong)
        {
            SetValue((sbyte)(ulong)newValue);
            return;
        }
        if (newValue is float)
        {
            SetValue((sbyte)(float)newValue);
            return;
        }
        if (newValue is double)
        {
            SetValue((sbyte)(double)newValue);
            return;
        }
        // Other types, such as strings, go through Convert.ToSByte, which throws on out-of-range
        // or unconvertible input.
        SetValue(Convert.ToSByte(newValue));
    }

    public override ValueBase Clone()
    {
        SByteValue copy = new SByteValue();
        copy.SetValue(value);
        copy.SetElementType(GetElementType());
        return copy;
    }

    public override int KindCode
    {
        get { return 17; }
    }

    public override ValueBase Assign(ValueBase source)
    {
        SetElementType(source.GetElementType());
        switch (source.KindCode)
        {
            case 3:
                SetValue(Convert.ToSByte(((BoolValue)source).Value()));
                break;
            case 17:
                SetValue(((SByteValue)source).GetValue());
                break;
            case 12:
                // Boxing the enum as object lets Convert use its underlying number. A value
                // outside -128 to 127 throws here, unlike the cast cases.
                SetValue(Convert.ToSByte((object)((EnumValueBox)source).GetEnumValue()));
                break;
            case 7:
                SetValue((sbyte)((ByteValue)source).GetByte());
                break;
            case 20:
                SetValue((sbyte)((Int16Value)source).Number());
                break;
            case 21:
                SetValue((sbyte)((IntValue)source).Value());
                break;
            case 18:
                SetValue((sbyte)((UInt16Value)source).GetUnsigned());
                break;
            case 22:
                SetValue((sbyte)((UInt32Value)source).GetValue());
                break;
            case 6:
                SetValue((sbyte)((LongValue)source).GetValue());
                break;
            case 5:
                SetValue((sbyte)((UnsignedLongValue)source).GetValue());
                break;
            case 16:
                SetValue(Convert.ToSByte(((ReferenceValue)source).GetContent()));
                break;
            case 19:
                SetValue((sbyte)(int)((NativeIntValue)source).Value());
                break;
            case 8:
                SetValue((sbyte)((SingleValue)source).GetValue());
                break;
            case 2:
                SetValue((sbyte)((DoubleValue)source).GetNumber());
                break;
            default:
                // Unlisted codes throw after SetElementType has already copied the source's
                // element type.
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
