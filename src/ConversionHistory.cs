/*
 * Reads the status strings that the conversion code reports through its update callback
 * (convUpdate): the kind of each status, the outcome a history row shows for it, its display text
 * and the progress it carries.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ObroTra.BaseTools.Rules.Actions;

public static class ConversionHistory
{
    public enum ConversionOutcome
    {
        Initial,
        InProgress,
        Done,
        Error,
        Retry,
        Skip,
        History,
        Changes,
        Attention,
        Skips
    }

    public enum SourceKind
    {
        Unknown,
        Pending,
        Completed,
        Failed,
        Current
    }

    /// <summary>
    /// The start of a conversion and its retries are Pending, the done and not-converted statuses
    /// and a cancel end it, and the engine's progress reports are Current.
    /// </summary>
    public static SourceKind ParseSourceKind(string status)
    {
        if (status == StringResources.Lookup(2038896543) || Fill(status, StringResources.Lookup(2038897554)) != null || Fill(status, DocConversionAction.ConvertingAgainStatus) != null)
        {
            return SourceKind.Pending;
        }
        if (status == StringResources.Lookup(2038898500))
        {
            return SourceKind.Completed;
        }
        if (status == StringResources.Lookup(2038897581) || status == DocConversionAction.CancelledStatus)
        {
            return SourceKind.Failed;
        }
        return FormatProgress(status) != null ? SourceKind.Current : SourceKind.Unknown;
    }

    public static ConversionOutcome ToOutcome(string status)
    {
        switch (ParseSourceKind(status))
        {
            case SourceKind.Pending:
            case SourceKind.Current:
                return ConversionOutcome.InProgress;
            case SourceKind.Completed:
                return ConversionOutcome.Done;
            case SourceKind.Failed:
                return ConversionOutcome.Error;
            default:
                return ConversionOutcome.Initial;
        }
    }

    public static string FormatDuration(TimeSpan span)
    {
        if (span.TotalSeconds < 10d)
        {
            return Localizer.FormatText("{0:0.0} s", span.TotalSeconds);
        }
        if (span.TotalHours >= 1d)
        {
            return Localizer.FormatText("{0} h {1} min", (int)span.TotalHours, span.Minutes);
        }
        return span.TotalMinutes >= 1d ? Localizer.FormatText("{0} min {1} s", (int)span.TotalMinutes, span.Seconds) : Localizer.FormatText("{0} s", (int)span.TotalSeconds);
    }

    /// <summary>The status in the interface language, its numbers kept.</summary>
    public static string Localize(string status)
    {
        foreach (string format in new[] { DocConversionAction.ConvertingPercentStatus, DocConversionAction.ConvertingPageStatus, DocConversionAction.ConvertingAgainStatus, StringResources.Lookup(2038897554) })
        {
            double[] values = Fill(status, format);
            if (values != null)
            {
                return Localizer.FormatText(format, values.Cast<object>().ToArray());
            }
        }
        return Localizer.Translate(status);
    }

    /// <summary>The text of an engine progress report, or null when the status is none.</summary>
    public static string FormatProgress(string status)
    {
        return status == DocConversionAction.ConvertingInternallyStatus || Fill(status, DocConversionAction.ConvertingPercentStatus) != null || Fill(status, DocConversionAction.ConvertingPageStatus) != null ? Localize(status) : null;
    }

    /// <summary>The share of the file done, 0 to 1, that a percent or page report gives.</summary>
    public static double? ParsePercent(string status)
    {
        double[] percent = Fill(status, DocConversionAction.ConvertingPercentStatus);
        if (percent != null)
        {
            return Math.Min(1d, percent[0] / 100d);
        }
        double[] page = Fill(status, DocConversionAction.ConvertingPageStatus);
        return page != null && page[1] > 0d ? Math.Min(1d, page[0] / page[1]) : (double?)null;
    }

    /// <summary>The numbers a status was written with from format, or null when it was not.</summary>
    private static double[] Fill(string status, string format)
    {
        Match match = Regex.Match(status ?? string.Empty, "^" + Regex.Replace(Regex.Escape(format), @"\\\{\d}", @"(\d+(?:\.\d+)?)") + "$");
        return match.Success ? match.Groups.Cast<Group>().Skip(1).Select(g => double.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray() : null;
    }
}
