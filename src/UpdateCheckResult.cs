/// <summary>
/// Carries the latest known update and the update to install that a check found, plus an error
/// message.
/// </summary>
public sealed class UpdateCheckResult
{
	public UpdateEntry Latest;
	public UpdateEntry Pending;
	public string ErrorMessage;
	public UpdateCheckResult()
	{
	}

	public bool HasError()
	{
		return ErrorMessage != null;
	}
}
