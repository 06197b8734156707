/*
 * Holds the paths, page size, document metadata, timestamps and outcome of one conversion as
 * public fields.
 */
using System;

public sealed class ConversionJob
{
    public string SourcePath;
    public string TargetPath;
    public int Width;
    public int Height;
    public string Title;
    public string Author;
    public int PageCount;
    public string Subject;
    public string Keywords;
    public string Creator;
    public string Producer;
    public DateTime Created;
    public DateTime? Completed;
    public DateTime? Started;
    public DateTime Modified;
    public bool Enabled;
    public bool? Succeeded;

    public ConversionJob()
    {
    }

    /// <summary>
    /// A job counts as pending until Completed is set, whatever Started or Succeeded hold.
    /// </summary>
    public bool IsPending() => !Completed.HasValue;
}
