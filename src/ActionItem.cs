/*
 * Pairs a display text with an enabled flag and a parameterless callback. Nothing here invokes the
 * callback or checks the flag.
 */
using System;

public sealed class ActionItem
{
	private string text;
	private bool isEnabled;
	private Action callback;

	public string Text
	{
		get => text;
		set => text = value;
	}

	public bool IsEnabled()
	{
		return isEnabled;
	}

	public void SetIsEnabled(bool value)
	{
		isEnabled = value;
	}

	public Action GetCallback()
	{
		return callback;
	}

	public void SetCallback(Action value)
	{
		callback = value;
	}
}
