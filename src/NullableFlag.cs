/*
 * Wraps a nullable int that RuntimeBridge builds from text or from a bool. Every read, comparison,
 * hash and text form first turns it back into a bool through RuntimeBridge.SendNullableInt.
 * GetTypeCode always reports Boolean.
 */
using System;
using System.Threading;

#pragma warning disable 1591

public struct NullableFlag
{
	int? value;
	public NullableFlag(string useLogFile)
	{
		value = RuntimeBridge.SendText(useLogFile);
	}

	public bool GetFlag()
	{
		return RuntimeBridge.SendNullableInt(value);
	}

	public void SetFlag(bool value)
	{
		this.value = RuntimeBridge.SendFlag(value);
	}

	public void Reset()
	{
		// Same as SetFlag(false).
		value = RuntimeBridge.SendFlag(false);
	}

	public int ComputeHash()
	{
		return RuntimeBridge.SendNullableInt(value).GetHashCode();
	}

	public bool EqualsFlag(bool z)
	{
		return RuntimeBridge.SendNullableInt(value).Equals(z);
	}

	public bool MatchesObject(object boolObj)
	{
		return RuntimeBridge.SendNullableInt(value).Equals(boolObj);
	}

	public int CompareFlag(bool z)
	{
		return RuntimeBridge.SendNullableInt(value).CompareTo(z);
	}

	public int CompareObject(object boolObj)
	{
		return RuntimeBridge.SendNullableInt(value).CompareTo(boolObj);
	}

	public TypeCode GetTypeCode()
	{
		return TypeCode.Boolean;
	}

	public string ToText()
	{
		return RuntimeBridge.SendNullableInt(value).ToString();
	}

	public string ToFormattedText(IFormatProvider provider)
	{
		return RuntimeBridge.SendNullableInt(value).ToString(provider);
	}
	/// <summary>
	/// The barrier comes after this read and before the write in WriteFlag, so no later access
	/// moves ahead of the read and no earlier one moves past the write.
	/// </summary>
	public bool ReadFlag()
	{
		var result = RuntimeBridge.SendNullableInt(value);
		Thread.MemoryBarrier();
		return result;
	}

	public void WriteFlag(bool newValue)
	{
		Thread.MemoryBarrier();
		value = RuntimeBridge.SendFlag(newValue);
	}
}
#pragma warning restore 1591
