/*
 * Converts HistoryRow objects to and from flat records, one per row, whose fields serialize under
 * short JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace ObroTra.UIComponents;

internal sealed class HistoryRecord
{
  public static readonly string SessionKind = StringResources.Lookup(2038898382);

  public static readonly string RowKind = StringResources.Lookup(2038761724);

  [JsonProperty("k")]
  public string Kind;

  [JsonProperty("id")]
  public string Id;

  [JsonProperty("at")]
  public DateTime At;

  [JsonProperty("o")]
  public string Origin;

  [JsonProperty("s")]
  public string Session;

  [JsonProperty("src")]
  public string Source;

  [JsonProperty("out")]
  public string Output;

  [JsonProperty("st")]
  public string Status;

  [JsonProperty("ms")]
  public long? TookMs;

  [JsonProperty("eng")]
  public string Engine;

  [JsonProperty("err")]
  public string Error;

  [JsonProperty("ff")]
  public string FreeFailure;

  [JsonProperty("ffd")]
  public string FreeFailureDetails;

  [JsonProperty("note")]
  public string Note;

  /// <summary>
  /// The file a row converted from. A row older than a day outlives the pruning while its
  /// Request, the file it wrote, is the Download of a live row: the later conversion of its
  /// output.
  /// </summary>
  [JsonIgnore]
  public string Download => Source;

  [JsonIgnore]
  public string Request => Output;

  /// <summary>
  /// Durations keep whole milliseconds, so 1234.9 ms is saved as 1234, and the engine is saved as
  /// its enum name. The undo record itself is not saved: only its description goes in Note, in
  /// place of any saved note.
  /// </summary>
  public static HistoryRecord Of(HistoryRow row) => new HistoryRecord
  {
    Kind = RowKind,
    Id = row.Id,
    At = row.When,
    Session = row.SessionId,
    Source = row.Source,
    Output = row.Output,
    Status = row.Status,
    TookMs = row.Took.HasValue ? (long)row.Took.Value.TotalMilliseconds : (long?)null,
    Engine = row.Engine?.ToString(),
    Error = row.ErrorDetails,
    FreeFailure = row.FreeFailure,
    FreeFailureDetails = row.FreeFailureDetails,
    Note = row.Undo != null ? row.Undo.DescribeUndo() : row.SavedNote
  };

  public HistoryRow ToRow()
  {
    HistoryRow row = new HistoryRow(Id, Session, Source ?? string.Empty, Output ?? string.Empty, Status, At);
    if (TookMs.HasValue)
    {
      row.Took = TimeSpan.FromMilliseconds(TookMs.Value);
    }

    // A missing or unrecognised engine name leaves Engine unset instead of failing the load.
    if (Engine != null && Enum.TryParse(Engine, out Conversions.Engines.EngineChoice parsed))
    {
      row.Engine = parsed;
    }

    row.ErrorDetails = Error;
    row.FreeFailure = FreeFailure;
    row.FreeFailureDetails = FreeFailureDetails;
    // The saved undo description returns as SavedNote, so a restored row shows the same status
    // text but has no undo to run.
    row.SavedNote = Note;
    return row;
  }
}
