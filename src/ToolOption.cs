/*
 * Pairs a switch key with a display name, and ToString shows only the name. IsHelpSwitch compares
 * the key ordinally and case-sensitively against two looked-up resource strings.
 */
using System;

#pragma warning disable 1591
public sealed class ToolOption
{
	private readonly string key;
	private readonly string name;

	public ToolOption(string key, string name)
	{
		this.key = key;
		this.name = name;
	}

	public bool IsHelpSwitch()
	{
		return string.Equals(GetKey(), StringResources.Lookup(2038931475)) ||
			string.Equals(GetKey(), StringResources.Lookup(2038931509));
	}

	public string GetKey()
	{
		return key;
	}

	public string Code => key;

	public string Name => name;
	public override string ToString()
	{
		return Name;
	}
}
#pragma warning restore 1591
