/// <summary>
/// One manifest entry for an edition and channel. GetVersion parses Version together with Build and
/// falls back to the default SemanticVersion when parsing fails. FormatVersion appends Note,
/// wrapped in two looked-up strings, only when Note holds non-whitespace text.
/// </summary>
public sealed class UpdateEntry {
	public string Edition;
	public string Channel;
	public string Version;
	public int Build;
	public string Note;
	public string Url;
	public string Sha256;
	public long Size;
	public string Path;
	public string Description;

	public UpdateEntry() {
	}

	public SemanticVersion GetVersion() {
		SemanticVersion version;
		if (!SemanticVersion.TryParse(Version, Build, out version)) {
			return default(SemanticVersion);
		}
		return version;
	}

	public string FormatVersion() {
		return GetVersion().FormatVersion() + (string.IsNullOrWhiteSpace(Note) ? string.Empty : StringResources.Lookup(2038902627) + Note + StringResources.Lookup(2038896958));
	}
}
