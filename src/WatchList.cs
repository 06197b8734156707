/*
 * Keeps an observable list of watch rows built from conversion entries, finds rows by their
 * Matches test, and removes rows while also removing their matching conversion from a manager.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ObroTra;
using ObroTra.Conversions;
using ObroTra.UIComponents;

/// <summary>
/// Holds the rows of the watched conversions
/// </summary>
public sealed class WatchList
{
    private readonly ObservableCollection<WatchRow> _rows = new ObservableCollection<WatchRow>();

    public ObservableCollection<WatchRow> GetRows()
    {
        return _rows;
    }

    public void AddRow(ConversionEntry entry)
    {
        GetRows().Add(new WatchRow(entry));
    }

    public void SetRow(ConversionEntry entry, int index)
    {
        // The index must already exist; the collection throws otherwise.
        GetRows()[index] = new WatchRow(entry);
    }

    public WatchRow FindRow(ConversionEntry entry)
    {
        return GetRows().FirstOrDefault(row => row.Matches(entry));
    }

    public ConversionEntry FindConversion(WatchRow row, ConversionManager manager)
    {
        return manager.SearchConversion(row.FromDir, row.FromType, row.ToDir, row.ToType);
    }

    /// <summary>
    /// The row is removed even when the manager has no matching conversion.
    /// </summary>
    public void ProcessRows(WatchRow[] rows, ConversionManager manager)
    {
        foreach (WatchRow row in rows)
        {
            ConversionEntry entry = FindConversion(row, manager);
            if (entry != null)
            {
                manager.RemoveConversion(entry);
            }
            GetRows().Remove(row);
        }
    }
}
