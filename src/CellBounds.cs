/// <summary>
/// Holds a cell's row and column index and its unsigned minimum and maximum width and height, each
/// behind a plain get/set pair. The setters store values as given, so a minimum is never checked
/// against its maximum.
/// </summary>
sealed class CellBounds
{
	private int rowIndex;
	private int columnIndex;
	private uint minWidth;
	private uint maxWidth;
	private uint minHeight;
	private uint maxHeight;

	public CellBounds()
	{
	}

	public int GetRowIndex()
	{
		return rowIndex;
	}

	public void SetRowIndex(int value)
	{
		rowIndex = value;
	}

	public int GetColumnIndex()
	{
		return columnIndex;
	}

	public void SetColumnIndex(int value)
	{
		columnIndex = value;
	}

	public uint GetMinWidth()
	{
		return minWidth;
	}

	public void SetMinWidth(uint value)
	{
		minWidth = value;
	}

	public uint GetMaxWidth()
	{
		return maxWidth;
	}

	public void SetMaxWidth(uint value)
	{
		maxWidth = value;
	}

	public uint GetMinHeight()
	{
		return minHeight;
	}

	public void SetMinHeight(uint value)
	{
		minHeight = value;
	}

	public uint GetMaxHeight()
	{
		return maxHeight;
	}

	public void SetMaxHeight(uint value)
	{
		maxHeight = value;
	}
}
