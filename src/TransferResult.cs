/// <summary>
/// Carries the first and the exact update entry of a check plus an error message.
/// </summary>
public sealed class TransferResult
{
	public UpdateEntry Source;
	public UpdateEntry Target;
	public string ErrorMessage;
	public TransferResult()
	{
	}

	public bool HasError()
	{
		return ErrorMessage != null;
	}
}
