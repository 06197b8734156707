/// <summary>
/// How multi-page output is laid out: one file, or one file per page.
/// </summary>
public enum OutputMode
{
    /// <summary>One file: the first page, or every page in one TIFF.</summary>
    Combined,
    /// <summary>One file per page, numbered from 0.</summary>
    Separate,
    /// <summary>One file per page, numbered by its page number (from 1).</summary>
    PerPage
}
