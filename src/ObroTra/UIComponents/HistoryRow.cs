/*
 * Holds one conversion's state for binding to the UI. Setters raise PropertyChanged for every
 * displayed property they affect, and raise the internal Edited event whenever a stored value
 * changes. The status string drives IsConverting, IsDone and IsFailed through ConversionHistory,
 * and each change to it restamps When. A row that had finished and is set back to pending is
 * cleared of its timing, warnings, error and engine, ready to run again.
 */
using System;
using System.ComponentModel;
using System.IO;
using ObroTra.Conversions.Engines;

namespace ObroTra.UIComponents;

public class HistoryRow : INotifyPropertyChanged
{
  private string status;
  private bool finished;
  private TimeSpan? took;
  private string freeFailure;
  private string freeFailureDetails;
  private string errorDetails;
  private EngineChoice? engine;

  public HistoryRow(string source, string output, string status) : this(null, null, source, output, status, DateTime.Now)
  {
  }

  internal HistoryRow(string id, string sessionId, string source, string output, string status, DateTime when)
  {
    // A null id gets a new GUID written as 32 hex digits.
    Id = id ?? Guid.NewGuid().ToString("N");
    SessionId = sessionId;
    Source = source;
    Output = output;
    // Status is set before When because its setter stamps the current time; assigning When
    // afterwards keeps the given time for restored rows. No handler can be attached yet, so the
    // setter raises nothing here.
    Status = status;
    When = when;
  }

  public string Id { get; }

  public string SessionId { get; }

  public DateTime When { get; private set; }

  public ConversionHistory.ConversionOutcome Outcome => ConversionHistory.ToOutcome(status);

  /// <summary>
  /// How the history window files the row: one done with a free engine failure is Changes, one
  /// that was not converted Skips, and every other row, finished or not, History.
  /// </summary>
  public ConversionHistory.ConversionOutcome Action => IsDoneWithWarning ? ConversionHistory.ConversionOutcome.Changes
    : IsFailed ? ConversionHistory.ConversionOutcome.Skips : ConversionHistory.ConversionOutcome.History;

  internal event Action<HistoryRow> Edited;

  public string Source { get; }

  public string SourceName => Path.GetFileName(Source);

  public string SourceType => Path.GetExtension(Source);

  public string Output { get; }

  public string OutputName => Path.GetFileName(Output);

  public string OutputType => Path.GetExtension(Output);

  public string Status
  {
    get => status;
    set
    {
      status = value;
      ConversionHistory.SourceKind kind = ConversionHistory.ParseSourceKind(value);
      // The reset runs only when a finished row goes back to pending, not on a new row's first
      // pending status. errorDetails and engine are cleared through their fields, so they raise no
      // events of their own.
      if (kind == ConversionHistory.SourceKind.Pending && finished)
      {
        finished = false;
        Took = null;
        FreeFailure = null;
        FreeFailureDetails = null;
        errorDetails = null;
        engine = null;
      }

      if (kind == ConversionHistory.SourceKind.Completed || kind == ConversionHistory.SourceKind.Failed)
      {
        finished = true;
      }

      // Every assignment restamps When, even one that repeats the current status.
      When = DateTime.Now;
      Changed(FP.p_status);
      Changed(FP.p_converting);
      Changed(FP.p_status_text);
      Changed(FP.p_completed);
      Changed(FP.p_failed);
      Changed(FP.p_undo);
      Changed(FP.p_outcome);
      Changed(FP.p_when);
      Edited?.Invoke(this);
    }
  }

  public TimeSpan? Took
  {
    get => took;
    set
    {
      took = value;
      Changed(FP.p_took);
      Changed(FP.p_took_text);
      Edited?.Invoke(this);
    }
  }

  public string TookText => took.HasValue ? ConversionHistory.FormatDuration(took.Value) : string.Empty;

  public string StatusText
  {
    get
    {
      string text = ConversionHistory.Localize(status);
      // A live undo's description takes precedence over the saved note, and either one is appended
      // after " · ".
      if (Undo != null)
      {
        return text + " · " + Undo.DescribeUndo();
      }

      return string.IsNullOrEmpty(SavedNote) ? text : text + " · " + SavedNote;
    }
  }

  public UndoRecord Undo { get; private set; }

  public string SavedNote { get; set; }

  public bool CanUndo => Undo != null && Undo.CanUndo;

  public void SetUndo(UndoRecord record)
  {
    Undo = record;
    UndoChanged();
  }

  /// <summary>
  /// Lets callers refresh the undo text, CanUndo and status text after the current record's state
  /// changes, without replacing the record.
  /// </summary>
  public void UndoChanged()
  {
    Changed(FP.p_undo_text);
    Changed(FP.p_can_undo);
    Changed(FP.p_status_text);
    Edited?.Invoke(this);
  }

  public string FreeFailure
  {
    get => freeFailure;
    set
    {
      freeFailure = value;
      Edited?.Invoke(this);
      Changed(FP.p_free_failure);
      Changed(FP.p_has_free_failure);
      Changed(FP.p_outcome);
      Changed(FP.p_when);
    }
  }

  public bool HasFreeFailure => !string.IsNullOrEmpty(freeFailure);

  public string FreeFailureDetails
  {
    get => freeFailureDetails;
    set
    {
      freeFailureDetails = value;
      Edited?.Invoke(this);
      Changed(FP.p_has_free_failure_details);
    }
  }

  public int FreeTries { get; set; }

  public string ErrorDetails
  {
    get => errorDetails;
    set
    {
      errorDetails = value;
      Edited?.Invoke(this);
    }
  }

  public EngineChoice? Engine
  {
    get => engine;
    set
    {
      engine = value;
      Edited?.Invoke(this);
    }
  }

  /// <summary>
  /// A completed row counts as done with a warning when it carries a free failure, and as clean
  /// otherwise.
  /// </summary>
  public bool IsDoneClean => IsDone && !HasFreeFailure;

  public bool IsDoneWithWarning => IsDone && HasFreeFailure;

  public bool IsConverting => ConversionHistory.ParseSourceKind(status) == ConversionHistory.SourceKind.Pending;

  public bool IsDone => ConversionHistory.ParseSourceKind(status) == ConversionHistory.SourceKind.Completed;

  public bool IsFailed => ConversionHistory.ParseSourceKind(status) == ConversionHistory.SourceKind.Failed;

  public override string ToString() => Localizer.FormatText(FP.file, new object[] { SourceName, OutputName, StatusText });

  private void Changed(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));

  public event PropertyChangedEventHandler PropertyChanged;
}
