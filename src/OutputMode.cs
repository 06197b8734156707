/// <summary>
/// How multi-page output is laid out: one file, or one file per page.
/// </summary>
public enum OutputMode
{
    Combined,
    Separate,
    PerPage,
    SingleFile,
    SplitOneBased
}
