/// <summary>
/// States a license check can report, from valid through clock behind.
/// </summary>
public enum LicenseStatus
{
    Valid,
    RefreshSoon,
    RefreshOverdue,
    Ended,
    NotSigned,
    WrongProduct,
    WrongPc,
    NotCovered,
    ClockBehind
}
