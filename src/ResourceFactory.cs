/// <summary>
/// Implements IFileConverter by handing each call to ResourceLoader2.Create. Both ConvertFile
/// overloads append the suffix from LicenseTokens.GetSeedSuffix, while ConvertFileTo passes only
/// its two arguments.
/// </summary>
internal sealed class ResourceFactory : IFileConverter {
	public ConversionRecord ConvertFile(string first, string second, string third, string fourth, string fifth) {
		return ResourceLoader2.Create(first, second, third, fourth, fifth, LicenseTokens.GetSeedSuffix());
	}

	public ConversionRecord ConvertFile(string first, string second) {
		return ResourceLoader2.Create(first, second, LicenseTokens.GetSeedSuffix());
	}

	public ConversionRecord ConvertFileTo(string first, string second) {
		return ResourceLoader2.Create(first, second);
	}
}
