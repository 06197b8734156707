/// <summary>
/// Immutable record of one column-mapping rule: a rule name, source and target column names, a
/// format string, a numeric precision and a required flag. All are fixed by the constructor and
/// exposed only through getters. Nothing is validated, so null names or a negative precision are
/// stored as given.
/// </summary>
public sealed class Descriptor {
	private readonly string ruleName;

	private readonly string sourceColumn;

	private readonly string targetColumn;

	private readonly string format;

	private readonly int precision;

	private readonly bool required;

	public Descriptor(string ruleName, string sourceColumn, string targetColumn, string format, int precision, bool required) {
		this.ruleName = ruleName;
		this.sourceColumn = sourceColumn;
		this.targetColumn = targetColumn;
		this.format = format;
		this.precision = precision;
		this.required = required;
	}

	public string GetRuleName() {
		return ruleName;
	}

	public string GetSourceColumn() {
		return sourceColumn;
	}

	public string GetTargetColumn() {
		return targetColumn;
	}

	public string GetFormat() {
		return format;
	}

	public int GetPrecision() {
		return precision;
	}

	public bool IsRequired() {
		return required;
	}
}
