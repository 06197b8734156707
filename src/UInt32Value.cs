/*
 * Holds a uint in the same kind-coded value model and reports kind 22. SetValue(object) and Assign
 * both convert many numeric kinds to uint, mostly through explicit casts.
 */
using System;

internal sealed class UInt32Value : ValueBase {
	private uint number;

	public UInt32Value() {
	}

	public uint GetValue() {
		return number;
	}

	public void SetValue(uint newValue) {
		number = newValue;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override object GetBoxedValue() {
		return GetValue();
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override void SetValue(object newValue) {
		// Integral types use C#'s explicit conversion, which in the default unchecked context
		// keeps the low 32 bits, so -1 becomes 4294967295. Only other types go through
		// Convert.ToUInt32, which throws on negative or too-large values.
		if (newValue is short) {
			SetValue((uint)(short)newValue);
		} else if (newValue is int) {
			SetValue((uint)(int)newValue);
		} else if (newValue is long) {
			SetValue((uint)(long)newValue);
		} else if (newValue is ulong) {
			SetValue((uint)(ulong)newValue);
		} else if (newValue is float singleValue) {
			SetValue((uint)singleValue);
		} else if (newValue is double doubleValue) {
			SetValue((uint)doubleValue);
		} else {
			SetValue(Convert.ToUInt32(newValue));
		}
	}

	public override ValueBase Clone() {
		UInt32Value copy = new UInt32Value();
		copy.SetValue(number);
		copy.SetElementType(GetElementType());
		return copy;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override int KindCode {
		get { return 22; }
	}

	/// <summary>
	/// The element type is copied before the kind switch, so an unsupported kind throws
	/// ArgumentOutOfRangeException only after it has changed.
	/// </summary>
	public override ValueBase Assign(ValueBase other) {
		SetElementType(other.GetElementType());
		switch (other.KindCode) {
		case 19:
			SetValue((uint)(int)((NativeIntValue)other).Value());
			break;
		case 4:
			SetValue((uint)(UIntPtr)((UIntPtrValue)other).GetValue());
			break;
		case 2:
			SetValue((uint)((DoubleValue)other).GetNumber());
			break;
		case 3:
			// A Boolean becomes 0 or 1 through Convert.ToByte and then widens to uint.
			SetValue(Convert.ToByte(((BoolValue)other).Value()));
			break;
		case 7:
			SetValue((uint)((ByteValue)other).GetByte());
			break;
		case 8:
			SetValue((uint)((SingleValue)other).GetValue());
			break;
		case 20:
			SetValue((uint)((Int16Value)other).Number());
			break;
		case 21:
			SetValue((uint)((IntValue)other).Value());
			break;
		case 22:
			SetValue(((UInt32Value)other).GetValue());
			break;
		case 12:
			// Enum and reference content go through Convert.ToUInt32, so negative values throw
			// here instead of wrapping as the casts do.
			SetValue(Convert.ToUInt32(((EnumValueBox)other).GetEnumValue()));
			break;
		case 16:
			SetValue(Convert.ToUInt32(((ReferenceValue)other).GetContent()));
			break;
		case 17:
			SetValue((uint)((SByteValue)other).GetValue());
			break;
		case 18:
			SetValue((uint)((UInt16Value)other).GetUnsigned());
			break;
		case 5:
			SetValue((uint)((UnsignedLongValue)other).GetValue());
			break;
		case 6:
			SetValue((uint)((LongValue)other).GetValue());
			break;
		default:
			throw new global::System.ArgumentOutOfRangeException();
		}
		return this;
	}
}
