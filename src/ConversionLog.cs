/*
 * The conversion history behind the main window: the sessions (newest first) and the rows of the
 * HistoryStore in observable lists. New sessions, new rows and every edit of a row are written
 * through the store, and each change of the rows is reported to the Changed handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ObroTra.UIComponents;

public sealed class ConversionLog
{
    private readonly HistoryStore store;
    private readonly ObservableCollection<ConversionSession> sessions;
    private readonly ObservableCollection<HistoryRow> rows;
    private EventHandler changed;

    public ConversionLog(HistoryStore store)
    {
        this.store = store;
        SessionHistory history = store.Load();
        sessions = new ObservableCollection<ConversionSession>(history.GetSessions());
        rows = new ObservableCollection<HistoryRow>(history.GetHistoryRows());
        foreach (HistoryRow row in rows)
            row.Edited += OnRowEdited;
    }

    public HistoryStore GetHistoryStore() => store;

    public ObservableCollection<ConversionSession> GetSessions() => sessions;

    public ObservableCollection<HistoryRow> GetRows() => rows;

    public void AddChanged(EventHandler handler) => changed += handler;

    public ConversionSession FindSession(string id) => sessions.FirstOrDefault(session => session.Id == id);

    public ConversionSession StartSession(string origin)
    {
        ConversionSession session = new ConversionSession(Guid.NewGuid().ToString("N"), DateTime.Now, origin);
        sessions.Insert(0, session);
        store.Save(session);
        return session;
    }

    public HistoryRow FindRow(string source, string output) => rows.LastOrDefault(row => row.Source == source && row.Output == output);

    /// <summary>
    /// Sets the status of the session's row for this source and output, or adds that row.
    /// </summary>
    public void RecordStatus(string source, string output, string status, string sessionId)
    {
        HistoryRow row = rows.LastOrDefault(r => r.Source == source && r.Output == output && r.SessionId == sessionId);
        if (row != null)
        {
            row.Status = status;
            return;
        }
        row = new HistoryRow(null, sessionId, source, output, status, DateTime.Now);
        row.Edited += OnRowEdited;
        rows.Add(row);
        OnRowEdited(row);
    }

    public void ClearAll()
    {
        store.Clear();
        rows.Clear();
        sessions.Clear();
        changed?.Invoke(this, EventArgs.Empty);
    }

    private void OnRowEdited(HistoryRow row)
    {
        store.Save(row);
        changed?.Invoke(this, EventArgs.Empty);
    }
}
