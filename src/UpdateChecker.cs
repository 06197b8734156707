/*
 * Decides when an update check is due, downloads and parses the update manifest, and answers
 * update questions from the last manifest text stored in settings. CheckForUpdates tries each
 * manifest URL in turn through an injectable downloader that defaults to DownloadText. On the
 * first success it records the check time and manifest text in settings and saves them. The cached
 * getters parse that stored text again on every call, and their failures become null results
 * rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using ObroTra.Updates;

/// <summary>
/// Checks the update manifest for available updates
/// </summary>
public static class UpdateChecker
{
    /// <summary>
    /// The character limit for a manifest; DownloadText reads one character more to detect text
    /// that is longer.
    /// </summary>
    private const int MaxManifestChars = 1048576;

    public static readonly string[] ManifestUrls = new string[] { StringResources.Lookup(2038764191), StringResources.Lookup(2038764202) };
    public static readonly TimeSpan UpdateInterval = TimeSpan.FromHours(24d);
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(20d);

    /// <summary>
    /// Disabled or missing settings never trigger a check, and no previous check or at least 24
    /// hours since it always does. Otherwise a check is due only if the last check is more than one
    /// hour ahead of now: 2 hours ahead gives true, 30 minutes ahead gives false.
    /// </summary>
    public static bool IsCheckDue(UpdateSettings settings, DateTime now)
    {
        if (settings == null || !settings.Enabled)
        {
            return false;
        }
        if (settings.LastCheckUtc.HasValue && !(now - settings.LastCheckUtc.Value >= UpdateInterval))
        {
            // a last check lying in the future means the clock was changed
            return settings.LastCheckUtc.Value > now.AddHours(1d);
        }
        return true;
    }

    public static UpdateEntry GetCachedUpdate(DocumentLabel label, UpdateSettings settings)
    {
        if (settings == null || string.IsNullOrWhiteSpace(settings.LastManifest))
        {
            return null;
        }
        try
        {
            // Any parse or selection failure in the stored text yields null.
            return UpdateSelector.FindExactUpdate(UpdateManifest.Parse(settings.LastManifest), label, settings);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static UpdateEntry GetCachedLatest(DocumentLabel label, UpdateSettings settings)
    {
        if (settings == null || string.IsNullOrWhiteSpace(settings.LastManifest))
        {
            return null;
        }
        try
        {
            return UpdateSelector.FindFirstUpdate(UpdateManifest.Parse(settings.LastManifest), label, settings);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static UpdateCheckResult CheckForUpdates(DocumentLabel label, UpdateSettings settings, Func<string, string> download, DateTime now)
    {
        UpdateCheckResult result = new UpdateCheckResult();
        // The default downloader sends the label's text as the user agent with the 20 second
        // timeout.
        Func<string, string> downloader = download ?? (url => DownloadText(url, label.ToString(), RequestTimeout));
        // An override replaces the built-in URL list entirely instead of being tried first.
        string[] urls = settings?.ManifestUrlOverride != null ? new string[] { settings.ManifestUrlOverride } : ManifestUrls;
        List<string> errors = new List<string>();
        foreach (string url in urls)
        {
            try
            {
                string text = downloader(url);
                UpdateManifest manifest = UpdateManifest.Parse(text);
                result.Latest = UpdateSelector.FindFirstUpdate(manifest, label, settings);
                result.Pending = UpdateSelector.FindExactUpdate(manifest, label, settings);
                // Saving sits inside the try, so a failing Save is recorded as an error and the
                // next URL is tried.
                if (settings != null)
                {
                    settings.LastCheckUtc = now;
                    settings.LastManifest = text;
                    settings.Save();
                }
                return result;
            }
            catch (Exception ex)
            {
                errors.Add(url + StringResources.Lookup(2038899523) + ex.Message);
            }
        }
        // Reached only when every URL failed; Latest and Pending then stay at their defaults.
        result.ErrorMessage = string.Join(StringResources.Lookup(2038764262), errors);
        return result;
    }

    public static string DownloadText(string url, string userAgent, TimeSpan timeout)
    {
        // The OR adds TLS 1.2 to the process-wide protocols and keeps those already enabled.
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        WebRequest request = WebRequest.Create(url);
        request.Timeout = (int)timeout.TotalMilliseconds;
        HttpWebRequest httpRequest = request as HttpWebRequest;
        if (httpRequest != null)
        {
            httpRequest.UserAgent = userAgent;
            httpRequest.ReadWriteTimeout = (int)timeout.TotalMilliseconds;
            httpRequest.AllowAutoRedirect = true;
        }
        using (WebResponse response = request.GetResponse())
        {
            using (Stream stream = response.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // ReadBlock fills the buffer until it is full or the stream ends, so reading
                    // 1048577 characters means the text exceeds the limit and is rejected.
                    char[] buffer = new char[MaxManifestChars + 1];
                    int read = reader.ReadBlock(buffer, 0, buffer.Length);
                    if (read > MaxManifestChars)
                    {
                        throw new InvalidDataException(StringResources.Lookup(2038764319));
                    }
                    return new string(buffer, 0, read);
                }
            }
        }
    }
}
