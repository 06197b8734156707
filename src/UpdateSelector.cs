using System.Linq;
using ObroTra.Updates;

/// <summary>
/// Picks from the update manifest the entry for the running program: the newest of its channel
/// (DocumentLabel.Suffix, the manifest's channel name) and edition (Prefix, the item name).
/// </summary>
public static class UpdateSelector
{
    /// <summary>
    /// The newest entry of the program's channel and edition, newer than the running version or
    /// not: what the update page shows as the latest release.
    /// </summary>
    public static UpdateEntry FindFirstUpdate(UpdateManifest manifest, DocumentLabel current, UpdateSettings settings)
    {
        return manifest.Entries
            .Where(e => e.Channel == current.Suffix.ToLowerInvariant() && e.Edition == current.Prefix.ToLowerInvariant())
            .OrderByDescending(e => e.GetVersion())
            .FirstOrDefault();
    }

    /// <summary>
    /// That entry when it is newer than the running version and not the version the user chose
    /// to skip: the update to offer, else null.
    /// </summary>
    public static UpdateEntry FindExactUpdate(UpdateManifest manifest, DocumentLabel current, UpdateSettings settings)
    {
        UpdateEntry latest = FindFirstUpdate(manifest, current, settings);
        return latest != null && latest.GetVersion() > current.Tag && latest.GetVersion().ToString() != settings?.SkippedVersion ? latest : null;
    }
}
