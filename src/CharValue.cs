/*
 * Holds a single char under kind number 23 and converts other ValueBase values into it. Assign
 * reads the source's KindCode, casts the source to the matching class and converts its payload to
 * char, copying the element type as well. Clone makes a separate object with the same value and
 * element type.
 */
using System;

internal sealed class CharValue : ValueBase
{
    private char charValue;

    public CharValue()
    {
    }

    public char GetValue()
    {
        return charValue;
    }

    public void SetValue(char value)
    {
        charValue = value;
    }

    public override object GetBoxedValue()
    {
        return GetValue();
    }

    public override void SetValue(object value)
    {
        // Convert.ToChar accepts integer values from 0 to 65535 and one-character strings;
        // other inputs throw.
        SetValue(Convert.ToChar(value));
    }

    public override int KindCode
    {
        get
        {
            return 23;
        }
    }

    public override ValueBase Assign(ValueBase other)
    {
        // The element type is copied before the switch, so an unsupported kind throws only after
        // the element type has changed.
        SetElementType(other.GetElementType());
        // Integer sources use plain casts, which in an unchecked context keep only the low 16
        // bits, so 65601 becomes 65 ('A'). The Convert.ToChar cases check the range and throw
        // instead.
        switch (other.KindCode)
        {
            case 3:
                {
                    SetValue(Convert.ToChar(((BoolValue)other).Value()));
                    break;
                }

            case 21:
                {
                    SetValue((char)((IntValue)other).Value());
                    break;
                }

            case 6:
                {
                    SetValue((char)((LongValue)other).GetValue());
                    break;
                }

            case 20:
                {
                    SetValue((char)((Int16Value)other).Number());
                    break;
                }

            case 22:
                {
                    SetValue((char)((UInt32Value)other).GetValue());
                    break;
                }

            case 5:
                {
                    SetValue((char)((UnsignedLongValue)other).GetValue());
                    break;
                }

            case 18:
                {
                    SetValue((char)((UInt16Value)other).GetUnsigned());
                    break;
                }

            case 19:
                {
                    // A native int is narrowed to int first, then to char.
                    SetValue((char)(int)((NativeIntValue)other).Value());
                    break;
                }

            case 4:
                {
                    SetValue((char)(uint)((UIntPtrValue)other).GetValue());
                    break;
                }

            case 16:
                {
                    SetValue(Convert.ToChar(((ReferenceValue)other).GetContent()));
                    break;
                }

            case 17:
                {
                    SetValue((char)((SByteValue)other).GetValue());
                    break;
                }

            case 7:
                {
                    SetValue((char)((ByteValue)other).GetByte());
                    break;
                }

            case 23:
                {
                    SetValue(((CharValue)other).GetValue());
                    break;
                }

            case 12:
                {
                    SetValue(Convert.ToChar(((EnumValueBox)other).GetEnumValue()));
                    break;
                }

            default:
                {
                    // Kinds without a case end here, such as 8 and 2, which LongValue accepts.
                    throw new ArgumentOutOfRangeException();
                }
        }

        return this;
    }

    public override ValueBase Clone()
    {
        CharValue copy = new CharValue();
        copy.SetValue(charValue);
        copy.SetElementType(GetElementType());
        return copy;
    }
}
