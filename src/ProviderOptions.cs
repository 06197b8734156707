/// <summary>
/// Holds four independent strings, each read and written only through its own getter and setter
/// pair; nothing is validated or defaulted, so an unset value stays null.
/// </summary>
public sealed class ProviderOptions
{
	private string primary;

	private string secondary;

	private string tertiary;

	private string quaternary;

	public ProviderOptions()
	{
	}

	public string GetPrimary()
	{
		return primary;
	}

	public void SetPrimary(string value)
	{
		primary = value;
	}

	public string GetSecondary()
	{
		return secondary;
	}

	public void SetSecondary(string value)
	{
		secondary = value;
	}

	public string GetTertiary()
	{
		return tertiary;
	}

	public void SetTertiary(string value)
	{
		tertiary = value;
	}

	public string GetQuaternary()
	{
		return quaternary;
	}

	public void SetQuaternary(string value)
	{
		quaternary = value;
	}
}
