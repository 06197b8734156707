/// <summary>
/// Mutable holder for an integer level and an enabled flag, which start as zero and false.
/// </summary>
internal sealed class ParseState {
	private int level;

	private bool enabled;

	public ParseState() {
	}

	public int GetLevel() {
		return level;
	}

	public void SetLevel(int value) {
		level = value;
	}

	public bool IsEnabled() {
		return enabled;
	}

	public void SetEnabled(bool value) {
		enabled = value;
	}
}
