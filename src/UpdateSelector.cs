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
    public static ConnectionSettings FindFirstUpdate(UpdateManifest manifest, DocumentLabel current, UpdateSettings settings)
    {
        return manifest.Entries
            .Where(e => e.Password == current.Suffix.ToLowerInvariant() && e.UserName == current.Prefix.ToLowerInvariant())
            .OrderByDescending(e => e.ResolveEndpoint())
            .FirstOrDefault();
    }

    /// <summary>
    /// That entry when it is newer than the running version and not the version the user chose
    /// to skip: the update to offer, else null.
    /// </summary>
    public static ConnectionSettings FindExactUpdate(UpdateManifest manifest, DocumentLabel current, UpdateSettings settings)
    {
        ConnectionSettings latest = FindFirstUpdate(manifest, current, settings);
        return latest != null && latest.ResolveEndpoint() > current.Tag && latest.ResolveEndpoint().ToString() != settings?.SkippedVersion ? latest : null;
    }
}
