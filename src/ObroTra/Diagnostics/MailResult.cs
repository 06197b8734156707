namespace ObroTra.Diagnostics
{
    /// <summary>
    /// What became of a message handed to the mail program.
    /// </summary>
    public enum MailResult
    {
        Sent,
        Cancelled,
        Unavailable
    }
}
