/// <summary>
/// Builds a version label from looked-up resource strings, Prefix and the Tag version, and appends
/// Suffix only when it differs from its default. CreateDefault picks the prefix from the licence
/// check and reads Tag from the assembly; Tag must be set before BuildLabel.
/// </summary>
public sealed class DocumentLabel
{
	public SemanticVersion Tag;
	public string Prefix = StringResources.Lookup(2038909411);
	public string Suffix = StringResources.Lookup(2038764333);
	public DocumentLabel()
	{
	}

	public string BuildLabel()
	{
		return StringResources.Lookup(2038763772) + Prefix + StringResources.Lookup(2038903988) + Tag.ToString() + (Suffix == StringResources.Lookup(2038764333) ? string.Empty : StringResources.Lookup(2038903988) + Suffix);
	}

	public static DocumentLabel CreateDefault()
	{
		var prefix = ObroTra.BaseTools.Rules.Actions.DocConversionAction.IsLiced() ?
			StringResources.Lookup(2038764343) : (StringResources.Lookup(2038909411));
		var data = new DocumentLabel()
		{
			Prefix = prefix,
			Tag = SemanticVersion.FromAssembly(typeof(DocumentLabel).Assembly)
		};
		return data;
	}
}
