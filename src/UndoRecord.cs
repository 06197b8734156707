/*
 * What was done to a source file after it was converted: moved to another folder or sent to the
 * Recycle Bin. Undo puts the file back where it was, once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObroTra.Conversions;

public sealed class UndoRecord
{
    private readonly string source;
    private readonly IList<string> outputs;
    private readonly string target;
    private readonly bool recycled;
    private bool undone;

    private UndoRecord(string source, IList<string> outputs, string target, bool recycled)
    {
        this.source = source;
        this.outputs = outputs;
        this.target = target;
        this.recycled = recycled;
    }

    public static UndoRecord Create(string source, IList<string> outputs, string target)
    {
        return new UndoRecord(source, outputs, target, false);
    }

    public static UndoRecord CreateRecycled(string source, IList<string> outputs, string bin)
    {
        return new UndoRecord(source, outputs, bin, true);
    }

    /// <summary>
    /// A recycled source has no folder of its own to report.
    /// </summary>
    public bool IsDefault()
    {
        return recycled;
    }

    public string GetPath()
    {
        return target;
    }

    public string Source => source;

    public bool CanUndo => !undone;

    /// <summary>
    /// Returns null when the source is back in place, otherwise the reason it is not.
    /// </summary>
    public string Undo()
    {
        if (undone) return "The file was already put back.";
        if (File.Exists(source)) return "A file already stands at " + source;
        try
        {
            if (recycled)
            {
                string problem = RecycleBin.Restore(target, source);
                if (problem != null) return problem;
            }
            else
            {
                if (!File.Exists(target)) return "The moved file has gone: " + target;
                File.Move(target, source);
            }
        }
        catch (Exception q)
        {
            return q.Message;
        }
        undone = true;
        return null;
    }

    public string DescribeUndo()
    {
        if (undone) return "Put back at " + source;
        return recycled ? "Sent to the Recycle Bin" : "Moved to " + target;
    }
}
