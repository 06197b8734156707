namespace App.Attachments
{
    /// <summary>
    /// What a row of ItemDetailsPanel shows.
    /// </summary>
    public enum RowKind
    {
        Folder,
        File,
        Output
    }
}
