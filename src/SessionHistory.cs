/*
 * Holds a list of conversion sessions and a list of history rows; the getters return the lists
 * themselves, so callers edit them directly.
 */
using System.Collections.Generic;
using ObroTra.UIComponents;

public sealed class SessionHistory
{
    private readonly List<ConversionSession> _sessions = new List<ConversionSession>();
    private readonly List<HistoryRow> _historyRows = new List<HistoryRow>();

    public List<ConversionSession> GetSessions()
    {
        return _sessions;
    }

    public List<HistoryRow> GetHistoryRows()
    {
        return _historyRows;
    }
}
