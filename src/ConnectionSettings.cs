public sealed class ConnectionSettings {
	public string UserName;
	public string Password;
	public string Host;
	public int Port;
	public string Realm;
	public string Token;
	public string Label;
	public long Size;
	public string Path;
	public string Description;

	public ConnectionSettings() {
	}

	public SemanticVersion ResolveEndpoint() {
		SemanticVersion version;
		if (!SemanticVersion.TryParse(Host, Port, out version)) {
			return default(SemanticVersion);
		}
		return version;
	}

	public string BuildAddress() {
		return ResolveEndpoint().FormatVersion() + (string.IsNullOrWhiteSpace(Realm) ? string.Empty : StringResources.Lookup(2038902627) + Realm + StringResources.Lookup(2038896958));
	}
}
