/*
 * Reads and writes string settings in the current user's registry, under store paths looked up
 * from StringResources when the type is first used. Writes go to the settings store, by default
 * through the 32-bit registry view. In merge mode a write does not overwrite an existing value,
 * and a read falls back to the primary store when the value is missing. The static constructor
 * also runs a one-time copy of allowed values between two keys, guarded by a marker value in the
 * destination.
 */
using System;
using System.Globalization;
using System.Linq;

using Microsoft.Win32;

public sealed partial class RegistrySettings
{
    public static InternedString primaryStore;
    private static InternedString settingsStore;
    private static InternedString auxiliaryStore;

    /// <summary>
    /// Value names CopyRegistryValues may copy. IsAllowedKey matches them ignoring case, and also
    /// accepts any name starting with a further looked-up prefix.
    /// </summary>
    private static readonly String[] AllowedKeys;

    static RegistrySettings()
    {
        String primaryPath = StringResources.Lookup(2038771151);
        primaryStore.SetString(primaryPath);
        String settingsPath = StringResources.Lookup(2038772251);
        settingsStore.SetString(settingsPath);
        String auxiliaryPath = StringResources.Lookup(2038772263);
        auxiliaryStore.SetString(auxiliaryPath);

        AllowedKeys = new String[] {
            StringResources.Lookup(2038909432), StringResources.Lookup(2038910498), StringResources.Lookup(2038910533),
            StringResources.Lookup(2038910565), StringResources.Lookup(2038939497), StringResources.Lookup(2038931558),
            StringResources.Lookup(2038933018), StringResources.Lookup(2038772291), StringResources.Lookup(2038909627),
            StringResources.Lookup(2038927066), StringResources.Lookup(2038927049), StringResources.Lookup(2038927177),
            StringResources.Lookup(2038927215), StringResources.Lookup(2038927250), StringResources.Lookup(2038927269),
            StringResources.Lookup(2038766057), StringResources.Lookup(2038766706),
        };

        // The copy's destination is the same resource as the settings store path. Any exception
        // from it is ignored, so type initialization does not fail.
        try
        {
            CopyRegistryValues(StringResources.Lookup(2038772337), StringResources.Lookup(2038772251));
        }
        catch (Exception)
        {   // only for compatibility
        }
    }

    internal static bool IsAllowedKey(String key)
    {
        return AllowedKeys.Contains(key, StringComparer.OrdinalIgnoreCase)
            || key.StartsWith(StringResources.Lookup(2038910522), StringComparison.OrdinalIgnoreCase);
    }

    internal static void CopyRegistryValues(String src, String dest)
    {
        using (RegistryKey dstKey = Registry.CurrentUser.CreateSubKey(dest))
        {
            // A marker value in the destination means the copy already ran, so it runs at most
            // once per destination; a null key also stops it.
            if (dstKey == null || dstKey.GetValue(StringResources.Lookup(2038772405)) != null)
            {
                return;
            }

            using (RegistryKey srcKey = Registry.CurrentUser.OpenSubKey(src))
            {
                if (srcKey != null)
                {
                    foreach (String valueName in srcKey.GetValueNames())
                    {
                        // Only allowed names that are absent from the destination are copied,
                        // keeping their registry value kind, so existing destination values are
                        // never replaced.
                        if (IsAllowedKey(valueName) && dstKey.GetValue(valueName) == null)
                        {
                            dstKey.SetValue(valueName, srcKey.GetValue(valueName), srcKey.GetValueKind(valueName));
                        }
                    }
                }
            }

            // The marker is written even when the source key does not exist, so a source created
            // later is not copied. It holds the current UTC time, formatted with the invariant
            // culture.
            dstKey.SetValue(StringResources.Lookup(2038772405), DateTime.UtcNow.ToString(StringResources.Lookup(2038915909), CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Writes a value named src with data dest into the settings store in merge mode, so it is
    /// written only if no value of that name exists yet.
    /// </summary>
    public static void CopyRegistryValuesIfMissing(String src, String dest)
    {
        SendSettings(src, dest, true);
    }

    public static void SendSettings(String src, String dest, bool useMergeMode)
    {
        // Always uses the 32-bit registry view.
        SendSettingsRaw(settingsStore.GetString(), src, dest, true, useMergeMode);
    }

    public static void SendSettingsWithScope(String baseFolder, String src, String dest, bool is32On64Under64)
    {
        // Merge mode is always on here.
        SendSettingsRaw(baseFolder, src, dest, is32On64Under64, true);
    }

    public static String ReadString(String src)
    {
        return ReadStringOrDefault(src, true);
    }

    public static String ReadStringOrDefault(String src, bool useMergeMode)
    {
        return ReadStringRaw(settingsStore.GetString(), src, useMergeMode);
    }

    public static String ReadStringFromKey(String baseFolder, String src)
    {
        return ReadStringRaw(baseFolder, src, true);
    }

    /// <summary>
    /// Writes one string value under HKCU\baseFolder, in the 32-bit view when asked; in merge
    /// mode a value that is already there is kept.
    /// </summary>
    private static void SendSettingsRaw(String baseFolder, String src, String dest, bool is32On64Under64, bool useMergeMode)
    {
        using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, is32On64Under64 ? RegistryView.Registry32 : RegistryView.Default))
        using (RegistryKey key = root.CreateSubKey(baseFolder))
        {
            // CreateSubKey creates the folder path when it is missing, and a null dest is stored
            // as an empty string.
            if (useMergeMode && key.GetValue(src) != null)
                return;
            key.SetValue(src, dest ?? String.Empty);
        }
    }

    /// <summary>
    /// Reads one string value under HKCU\baseFolder, or null; in merge mode a value missing there
    /// is looked up in the primary store.
    /// </summary>
    private static String ReadStringRaw(String baseFolder, String src, bool useMergeMode)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseFolder))
        {
            // A value that is not a string reads as null, so it also triggers the fallback.
            String value = key?.GetValue(src) as String;
            if (value != null || !useMergeMode || baseFolder == primaryStore.GetString())
                return value;
        }
        // The fallback passes false, so at most one extra lookup happens, and when baseFolder is
        // already the primary store the lookup is not repeated.
        return ReadStringRaw(primaryStore.GetString(), src, false);
    }

    public static void DeleteSetting(String key)
    {
        try
        {
            using var regKey = Registry.CurrentUser.OpenSubKey(settingsStore.GetString(), true);
            if (regKey == null)
                return;

            // DeleteValue throws when the value is absent. That, like any other failure here, is
            // swallowed, so deleting a missing setting has no effect.
            regKey.DeleteValue(key);
        }
        catch (Exception)
        {
            // no problem
        }
    }
}
