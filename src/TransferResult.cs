/// <summary>
/// Carries source and target connection settings plus an error message.
/// </summary>
public sealed class TransferResult
{
	public ConnectionSettings Source;
	public ConnectionSettings Target;
	public string ErrorMessage;
	public TransferResult()
	{
	}

	public bool HasError()
	{
		return ErrorMessage != null;
	}
}
