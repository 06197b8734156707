/*
 * Plain data holder for one record: active flag, title, author, category, optional timestamp, body
 * and source.
 */
using System;

public sealed class ConversionRecord
{
	public bool IsActive;
	public string Title;
	public string Author;
	public string Category;
	public DateTime? Timestamp;
	public string Body;
	public string Source;

	public bool HasBody()
	{
		return Body == null;
	}
}
