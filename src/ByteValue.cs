/*
 * Holds one byte and fills it from other numeric values or value boxes, narrowing each by a cast
 * or by Convert.ToByte. Clone copies both the byte and the element type kept by ValueBase.
 * KindCode 7 is the code that Assign matches to recognise another ByteValue.
 */
using System;

internal sealed class ByteValue : ValueBase
{
    private byte value;

    public ByteValue()
    {
    }

    public byte GetByte()
    {
        return value;
    }

    public void SetByte(byte value)
    {
        this.value = value;
    }

    public override ValueBase Clone()
    {
        ByteValue copy = new ByteValue();
        copy.SetByte(value);
        copy.SetElementType(GetElementType());
        return copy;
    }

    public override object GetBoxedValue() => GetByte();

    public override int KindCode => 7;

    /// <summary>
    /// Integer and floating types are cast; in the default unchecked context an integer keeps its
    /// low eight bits (int 300 gives 44) and a float drops its fraction (3.9 gives 3). Everything
    /// else, such as byte, sbyte, decimal, bool or string, goes through Convert.ToByte, which
    /// throws OverflowException outside 0 to 255 (sbyte -1 throws).
    /// </summary>
    public override void SetValue(object value)
    {
        if (value is short)
        {
            SetByte((byte)(short)value);
            return;
        }
        if (value is int)
        {
            SetByte((byte)(int)value);
            return;
        }
        if (value is long)
        {
            SetByte((byte)(long)value);
            return;
        }
        if (value is ushort)
        {
            SetByte((byte)(ushort)value);
            return;
        }
        if (value is uint)
        {
            SetByte((byte)(uint)value);
            return;
        }
        if (value is ulong)
        {
            SetByte((byte)(ulong)value);
            return;
        }
        if (value is float)
        {
            SetByte((byte)(float)value);
            return;
        }
        if (value is double)
        {
            SetByte((byte)(double)value);
            return;
        }
        SetByte(Convert.ToByte(value));
    }

    public override ValueBase Assign(ValueBase other)
    {
        // The element type is copied before the switch, so a source that throws below still leaves
        // this box with the new element type.
        SetElementType(other.GetElementType());
        // Each case casts other to the box type paired with that code, so a box whose code does
        // not match its type throws InvalidCastException. Reference and enum contents go through
        // Convert.ToByte and so throw on values outside 0 to 255.
        switch (other.KindCode)
        {
        case 3:
            SetByte(Convert.ToByte(((BoolValue)other).Value()));
            break;
        case 7:
            SetByte(((ByteValue)other).GetByte());
            break;
        case 20:
            SetByte((byte)((Int16Value)other).Number());
            break;
        case 21:
            SetByte((byte)((IntValue)other).Value());
            break;
        case 6:
            SetByte((byte)((LongValue)other).GetValue());
            break;
        case 17:
            SetByte((byte)((SByteValue)other).GetValue());
            break;
        case 12:
            SetByte(Convert.ToByte((object)((EnumValueBox)other).GetEnumValue()));
            break;
        case 2:
            SetByte((byte)((DoubleValue)other).GetNumber());
            break;
        case 8:
            SetByte((byte)((SingleValue)other).GetValue());
            break;
        case 19:
            SetByte((byte)(int)((NativeIntValue)other).Value());
            break;
        case 4:
            SetByte((byte)(uint)((UIntPtrValue)other).GetValue());
            break;
        case 18:
            SetByte((byte)((UInt16Value)other).GetUnsigned());
            break;
        case 22:
            SetByte((byte)((UInt32Value)other).GetValue());
            break;
        case 5:
            SetByte((byte)((UnsignedLongValue)other).GetValue());
            break;
        case 16:
            SetByte(Convert.ToByte(((ReferenceValue)other).GetContent()));
            break;
        default:
            throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
