/*
 * Holds a non-null enum value in the ValueBase hierarchy and reports code 12 from KindCode. Assign
 * switches on the other box's code, casts that box to the paired class and converts its number
 * into the current enum type. SetValue and Assign keep the enum type fixed at construction; only
 * SetEnumValue can change it.
 */
using System;

internal sealed class EnumValueBox : ValueBase
{
    private Enum value;

    public EnumValueBox(Enum initial)
    {
        if (initial == null)
        {
            throw new ArgumentException();
        }
        value = initial;
    }

    public Enum GetEnumValue()
    {
        return value;
    }

    public void SetEnumValue(Enum newValue)
    {
        if (newValue == null)
        {
            throw new ArgumentException();
        }
        value = newValue;
    }

    public override object GetBoxedValue()
    {
        return GetEnumValue();
    }

    public override void SetValue(object newValue)
    {
        // Enum.Parse reads the object's text, either a member name or a numeric string, into the
        // current enum's type. An unknown name throws ArgumentException, and a null argument fails
        // on ToString.
        SetEnumValue((Enum)Enum.Parse(GetEnumValue().GetType(), newValue.ToString()));
    }

    public override int KindCode
    {
        get { return 12; }
    }

    public override ValueBase Assign(ValueBase other)
    {
        SetElementType(other.GetElementType());
        int kind = other.KindCode;
        switch (kind)
        {
            case 12:
            {
                Type enumType = value.GetType();
                Enum source = ((EnumValueBox)other).GetEnumValue();
                // A source of the same enum type is stored as is. Otherwise Enum.ToObject gives a
                // value of the current type with the same number, even when no member defines it.
                if (source.GetType() == enumType)
                {
                    SetEnumValue(source);
                }
                else
                {
                    SetEnumValue((Enum)Enum.ToObject(enumType, source));
                }
                break;
            }
            case 20:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((Int16Value)other).Number()));
                break;
            case 21:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((IntValue)other).Value()));
                break;
            case 6:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((LongValue)other).GetValue()));
                break;
            case 18:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((UInt16Value)other).GetUnsigned()));
                break;
            case 22:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((UInt32Value)other).GetValue()));
                break;
            case 5:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((UnsignedLongValue)other).GetValue()));
                break;
            case 17:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((SByteValue)other).GetValue()));
                break;
            case 7:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((ByteValue)other).GetByte()));
                break;
            case 16:
                SetEnumValue((Enum)Enum.ToObject(value.GetType(), ((ReferenceValue)other).GetContent()));
                break;
            // Any unlisted code throws, but SetElementType has already run, so the element type is
            // copied even though the value is not.
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    public override ValueBase Clone()
    {
        // Enum values are immutable, so the copy can hold the same value object as the original.
        EnumValueBox copy = new EnumValueBox(value);
        copy.SetElementType(GetElementType());
        return copy;
    }
}
