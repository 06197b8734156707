/*
 * Turns a switch, a target type and file names into options, mapping the switch onto the nested
 * and recursive flags, and ToArguments maps them back. The other members are plain fields that the
 * parsing never touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591
public sealed class ConversionOptions
{
	private string toType;
	private List<string> extraArguments;
	private bool isNested;
	private bool isRecursive;
	private string templatePath;
	private string saveIn;
	private Dictionary<string, string> replacements;
	private ObroTra.BaseTools.Rules.Actions.ConversionDetail conversionDetail;
	private bool isEnabled;
	/// <summary>
	/// Starts true, so a new instance counts as included until it is cleared.
	/// </summary>
	private bool isIncluded = true;

	public string ToType
	{
		get { return toType; }
		set { toType = value; }
	}

	public List<string> GetExtraArguments()
	{
		return extraArguments;
	}

	public void SetExtraArguments(List<string> value)
	{
		extraArguments = value;
	}
	public bool IsNested()
	{
		return isNested;
	}

	public void SetIsNested(bool value)
	{
		isNested = value;
	}
	public bool IsRecursive()
	{
		return isRecursive;
	}

	public void SetIsRecursive(bool value)
	{
		isRecursive = value;
	}
	public string GetTemplatePath()
	{
		return templatePath;
	}

	public void SetTemplatePath(string value)
	{
		templatePath = value;
	}
	public string SaveIn
	{
		get { return saveIn; }
		set { saveIn = value; }
	}
	public bool IsIncluded()
	{
		return isIncluded;
	}

	public void SetIsIncluded(bool value)
	{
		isIncluded = value;
	}
	public Dictionary<string, string> GetReplacements()
	{
		return replacements;
	}

	public void SetReplacements(Dictionary<string, string> value)
	{
		replacements = value;
	}
	public ObroTra.BaseTools.Rules.Actions.ConversionDetail GetConversionDetail()
	{
		return conversionDetail;
	}

	public void SetConversionDetail(ObroTra.BaseTools.Rules.Actions.ConversionDetail value)
	{
		conversionDetail = value;
	}
	public bool IsEnabled()
	{
		return isEnabled;
	}

	public void SetIsEnabled(bool value)
	{
		isEnabled = value;
	}

	/// <summary>
	/// Every input it rejects gives null rather than an exception, so callers must check the
	/// result.
	/// </summary>
	public static ConversionOptions FromArguments(string[] args)
	{
		if (args == null || args.Length < 3)
			return null;

		// The first switch also sets decryptingPdf, so isPrimary implies nested; matching only the
		// third switch leaves both flags false.
		var isPrimary = IsSwitchMatch(args[0], StringResources.Lookup(2038938345));
		var decryptingPdf = isPrimary || IsSwitchMatch(args[0], StringResources.Lookup(2038938384));
		if (!decryptingPdf && !IsSwitchMatch(args[0], StringResources.Lookup(2038938431)))
			return null;

		var toType = args[1].Trim();
		// Empty arguments are dropped, so {switch, "pdf", ""} ends with no files and returns null.
		var files = args.Skip(2).Where(arg => arg.Length > 0).ToList();

		// && binds tighter than ||, so an empty or whitespace type is rejected only for the second
		// switch, and an empty file list for all three.
		if (decryptingPdf && !isPrimary && toType.Length == 0 || files.Count == 0)
			return null;

		var result = new ConversionOptions();
		result.ToType = toType;
		result.SetExtraArguments(files);
		result.SetIsNested(decryptingPdf);
		result.SetIsRecursive(isPrimary);
		return result;
	}

	/// <summary>
	/// Either '/' or '-' is accepted as the prefix, and the first character of name is skipped too,
	/// so "/ABC" matches "-abc".
	/// </summary>
	public static bool IsSwitchMatch(string arg, string name)
	{
		if (arg != null && arg.Length > 1 && (arg[0] == '/' || arg[0] == '-'))
			return string.Equals(arg.Substring(1), name.Substring(1), StringComparison.OrdinalIgnoreCase);
		return false;
	}

	/// <summary>
	/// Recursive wins over nested, as in FromArguments, so parsed options rebuild the same switch;
	/// extra arguments must be non-null, or Concat throws ArgumentNullException.
	/// </summary>
	public string[] ToArguments()
	{
		var command = IsRecursive() ?
			StringResources.Lookup(2038938345) :
			IsNested() ? StringResources.Lookup(2038938384) :
			StringResources.Lookup(2038938431);
		return new [] { command, ToType }.Concat(GetExtraArguments()).ToArray();
	}
}
#pragma warning restore 1591
