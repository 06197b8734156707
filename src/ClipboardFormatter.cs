/*
 * The text of one history row for the clipboard: source, output, status, time and what went wrong,
 * one line each, empty parts left out.
 */
using System;
using System.Globalization;
using System.Linq;
using ObroTra.UIComponents;

public static class ClipboardFormatter
{
    public static string Format(HistoryRow row)
    {
        return string.Join(Environment.NewLine, new[] { row.Source, row.Output, row.StatusText, row.When.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), row.FreeFailure, row.FreeFailureDetails, row.ErrorDetails }
            .Where(part => !string.IsNullOrEmpty(part)));
    }
}
