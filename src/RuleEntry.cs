/// <summary>
/// Stores a rule state, a label and an active flag as plain fields. Its GetPriority override always
/// returns 1, whatever those fields hold.
/// </summary>
sealed class RuleEntry : StateBase
{
	private UpdateState rule;
	private string label;
	private bool isActive;

	public RuleEntry()
	{
	}

	public UpdateState GetRule()
	{
		return rule;
	}

	public void SetRule(UpdateState value)
	{
		rule = value;
	}

	public string GetLabel()
	{
		return label;
	}

	public void SetLabel(string value)
	{
		label = value;
	}

	public bool IsActive()
	{
		return isActive;
	}

	public void SetIsActive(bool value)
	{
		isActive = value;
	}

	public override byte GetPriority()
	{
		return 1;
	}
}
