/*
 * Names shared by the interface code: the properties a HistoryRow raises PropertyChanged for, and
 * the texts of the format chips and of a history row.
 */
public static class FP
{
    public static string p_status => "Status";
    public static string p_converting => "IsConverting";
    public static string p_status_text => "StatusText";
    public static string p_completed => "IsDone";
    public static string p_failed => "IsFailed";
    public static string p_undo => "Undo";
    public static string p_outcome => "Outcome";
    public static string p_when => "When";
    public static string p_took => "Took";
    public static string p_took_text => "TookText";
    public static string p_undo_text => "UndoText";
    public static string p_can_undo => "CanUndo";
    public static string p_free_failure => "FreeFailure";
    public static string p_has_free_failure => "HasFreeFailure";
    public static string p_has_free_failure_details => "HasFreeFailureDetails";

    public static string file => "{0} -> {1}: {2}";
    public static string add => "Add a format";
    public static string full => "At most {0} formats";
    public static string remove => "Remove {0}";
    public static string drag => "Drag to change the order";
}
