/*
 * Represents a typed value that lives in one slot of an Array, addressed by a long index, so reads
 * and writes go straight to the array rather than to a stored copy. Assign and Clone copy the
 * array reference, the index and the type information, and IsSameAs compares the array by
 * reference together with the index.
 */
using System;

internal sealed class ArrayElement : TypedValue {
	private Array array;

	private long index;

	public ArrayElement() {
	}

	public Array GetArray() {
		return array;
	}

	public void SetArray(Array value) {
		array = value;
	}

	public long GetIndex() {
		return index;
	}

	public void SetIndex(long value) {
		index = value;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override object GetValue() {
		return array.GetValue(index);
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override void SetTargetValue(object value) {
		array.SetValue(value, index);
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	public override int KindCode {
		get { return 11; }
	}

	/// <summary>
	/// Only another array element (kind 11) can be assigned. The element type is set before the
	/// kind check, so input that is rejected still changes it before the exception is thrown.
	/// </summary>
	public override ValueBase Assign(ValueBase other) {
		SetElementType(other.GetElementType());
		int kind = other.KindCode;
		if (kind == 11) {
			ArrayElement element = (ArrayElement)other;
			SetArray(element.GetArray());
			SetIndex(element.GetIndex());
			SetValueType(element.GetValueType());
		} else {
			throw new global::System.ArgumentOutOfRangeException();
		}
		return this;
	}

	public override ValueBase Clone() {
		ArrayElement copy = new ArrayElement();
		copy.SetArray(array);
		copy.SetIndex(index);
		copy.SetValueType(GetValueType());
		copy.SetElementType(GetElementType());
		return copy;
	}

	/// <summary>
	/// The cast throws InvalidCastException when other is not an ArrayElement. Two elements match
	/// only when they point at the same array instance and the same index; equal contents in
	/// different arrays do not count.
	/// </summary>
	public override bool IsSameAs(TypedValue other) {
		ArrayElement element = (ArrayElement)other;
		if ((object)GetArray() == element.GetArray()) {
			return GetIndex() == element.GetIndex();
		}
		return false;
	}
}
