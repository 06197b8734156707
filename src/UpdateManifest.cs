/*
 * Parses manifest JSON into a format version, a revision and a flat list of update entries. The
 * root must be an object with format version 2 and an object body. Below the body, nested objects
 * of groups, channels and items are walked, and each item object becomes an entry whose edition
 * and channel come from the lowercased item and channel names. Non-object values at any level are
 * skipped. Every problem surfaces as a FormatException, including JSON syntax errors, an entry
 * whose version and build fail SemanticVersion.TryParse, and a result with no entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Parsed content of the update manifest
/// </summary>
public sealed class UpdateManifest
{
    public int FormatVersion;
    public int Revision;
    public List<UpdateEntry> Entries = new List<UpdateEntry>();

    public static UpdateManifest Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new FormatException(StringResources.Lookup(2038763748));
        }
        JObject root;
        try
        {
            root = JToken.Parse(json) as JObject;
        }
        catch (JsonException ex)
        {
            // JSON syntax errors are rewrapped, so callers only need to catch FormatException.
            throw new FormatException(StringResources.Lookup(2038763778) + ex.Message, ex);
        }
        if (root == null)
        {
            throw new FormatException(StringResources.Lookup(2038763871));
        }
        // A missing or non-numeric version reads as 0 and is rejected by the check below.
        UpdateManifest manifest = new UpdateManifest { FormatVersion = ReadInt(root[StringResources.Lookup(2038763888)]) };
        if (manifest.FormatVersion != 2)
        {
            throw new FormatException(StringResources.Lookup(2038763877) + manifest.FormatVersion.ToString() + StringResources.Lookup(2038763997));
        }
        JObject body = root[StringResources.Lookup(2038763986)] as JObject;
        if (body == null)
        {
            throw new FormatException(StringResources.Lookup(2038763972));
        }
        manifest.Revision = ReadInt(body[StringResources.Lookup(2038765074)]);
        JObject groups = body[StringResources.Lookup(2038765060)] as JObject;
        // Missing or non-object groups add no entries, which fails the empty check at the end.
        if (groups != null)
        {
            foreach (JProperty group in groups.Properties())
            {
                JObject channels = group.Value as JObject;
                if (channels == null)
                {
                    continue;
                }
                foreach (JProperty channel in channels.Properties())
                {
                    JObject items = channel.Value as JObject;
                    if (items == null)
                    {
                        continue;
                    }
                    foreach (JProperty item in items.Properties())
                    {
                        JObject data = item.Value as JObject;
                        if (data == null)
                        {
                            continue;
                        }
                        // The group name is not stored in the entry; it appears only in the
                        // version error message.
                        UpdateEntry entry = new UpdateEntry
                        {
                            Edition = item.Name.ToLowerInvariant(),
                            Channel = channel.Name.ToLowerInvariant(),
                            Version = ReadString(data[StringResources.Lookup(2038765112)]),
                            Build = ReadInt(data[StringResources.Lookup(2038765098)]),
                            Note = ReadString(data[StringResources.Lookup(2038765150)]),
                            Url = ReadString(data[StringResources.Lookup(2038765138)]),
                            Sha256 = (ReadString(data[StringResources.Lookup(2038765128)]) ?? string.Empty).Trim().ToLowerInvariant(),
                            Size = ReadLong(data[StringResources.Lookup(2038765181)]),
                            Path = ReadString(data[StringResources.Lookup(2038765169)]),
                            Description = ReadString(data[StringResources.Lookup(2038765157)])
                        };
                        SemanticVersion version;
                        // The parsed version is discarded; the loop only checks that the text and
                        // build are valid.
                        if (!SemanticVersion.TryParse(entry.Version, entry.Build, out version))
                        {
                            throw new FormatException(StringResources.Lookup(2038765204) + group.Name + StringResources.Lookup(2038918191) + channel.Name + StringResources.Lookup(2038918191) + item.Name);
                        }
                        manifest.Entries.Add(entry);
                    }
                }
            }
        }
        if (manifest.Entries.Count == 0)
        {
            throw new FormatException(StringResources.Lookup(2038765277));
        }
        return manifest;
    }

    /// <summary>
    /// Strings come back as they are and numbers as their JSON text; any other token or a missing
    /// one gives null.
    /// </summary>
    private static string ReadString(JToken token)
    {
        if (token != null && token.Type == JTokenType.String)
        {
            return (string)token;
        }
        if (token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float))
        {
            return token.ToString();
        }
        return null;
    }

    private static int ReadInt(JToken token)
    {
        // Only the upper end is clamped, so a value above int.MaxValue becomes int.MaxValue.
        return (int)Math.Min(int.MaxValue, ReadLong(token));
    }

    /// <summary>
    /// Missing tokens and unparseable values give 0; floats are truncated toward zero, so 3.9 gives
    /// 3, and numeric strings are parsed with the invariant culture.
    /// </summary>
    private static long ReadLong(JToken token)
    {
        if (token == null)
        {
            return 0L;
        }
        if (token.Type == JTokenType.Integer)
        {
            return (long)token;
        }
        if (token.Type == JTokenType.Float)
        {
            return (long)(double)token;
        }
        long value;
        if (token.Type != JTokenType.String || !long.TryParse((string)token, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return 0L;
        }
        return value;
    }
}
