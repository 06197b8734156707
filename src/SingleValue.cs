/// <summary>
/// Holds a float in a value model where each subclass reports a kind code, 8 here, and Assign
/// converts from other numeric kinds by switching on their codes. Integer sources widen implicitly,
/// so large long or uint values lose precision; for example, 16777217 becomes 16777216. Double and
/// reference content are cast explicitly. An unknown kind throws ArgumentOutOfRangeException, but
/// only after the element type has been copied. SetValue(object) goes through Convert.ToSingle,
/// which throws for objects it cannot convert.
/// </summary>
internal sealed class SingleValue : ValueBase {
	private float number;

	public SingleValue() {
	}

	public float GetValue() {
		return number;
	}

	public void SetValue(float newValue) {
		number = newValue;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override object GetBoxedValue() {
		return GetValue();
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override void SetValue(object newValue) {
		SetValue(global::System.Convert.ToSingle(newValue));
	}

	public override ValueBase Clone() {
		SingleValue copy = new SingleValue();
		copy.SetValue(number);
		copy.SetElementType(GetElementType());
		return copy;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override int KindCode {
		get { return 8; }
	}

	public override ValueBase Assign(ValueBase other) {
		SetElementType(other.GetElementType());
		switch (other.KindCode) {
		case 8:
			SetValue(((SingleValue)other).GetValue());
			break;
		case 7:
			SetValue(((ByteValue)other).GetByte());
			break;
		case 20:
			SetValue(((Int16Value)other).Number());
			break;
		case 21:
			SetValue(((IntValue)other).Value());
			break;
		case 2:
			SetValue((float)((DoubleValue)other).GetNumber());
			break;
		case 12:
			SetValue(global::System.Convert.ToSingle(((EnumValueBox)other).GetEnumValue()));
			break;
		case 17:
			SetValue(((SByteValue)other).GetValue());
			break;
		case 18:
			SetValue(((UInt16Value)other).GetUnsigned());
			break;
		case 6:
			SetValue(((LongValue)other).GetValue());
			break;
		case 16:
			SetValue((float)((ReferenceValue)other).GetContent());
			break;
		case 5:
			SetValue(((UnsignedLongValue)other).GetValue());
			break;
		case 22:
			SetValue(((UInt32Value)other).GetValue());
			break;
		default:
			throw new global::System.ArgumentOutOfRangeException();
		}
		return this;
	}
}
