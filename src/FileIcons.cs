/*
 * Maps a file extension or format label to one of eight icon-and-colour profiles, then returns
 * either the colour alone or a rendered ImageSource. Both public methods go through GetProfile. It
 * normalises the text, tries an exact keyword match across all profiles, then a prefix match, and
 * otherwise falls back to a grey document profile. The static constructor builds the profile
 * table, the fallback and the image cache once, and every caller shares them. Each distinct
 * icon-and-tint pair is rendered only once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

public static class FileIcons
{
    /// <summary>
    /// One row of the lookup table: the glyph to draw, the colour to draw it in, and the texts that
    /// select it. The fallback entry leaves Keywords null, which works only because that entry is
    /// never scanned.
    /// </summary>
    private sealed class IconEntry
    {
        public IconName Icon;
        public Color Tint;
        public string[] Keywords;
    }

    /// <summary>
    /// Both matching passes scan this array in order. When a text could match keywords in two
    /// profiles, the earlier profile wins, so reordering entries can change results.
    /// </summary>
    private static readonly IconEntry[] Profiles;
    private static readonly IconEntry DefaultProfile;
    /// <summary>
    /// Keyed by icon name and tint rather than by file name, so every file that resolves to the
    /// same profile shares one ImageSource.
    /// </summary>
    private static readonly Dictionary<string, ImageSource> Cache;

    static FileIcons()
    {
        Profiles = new[]
        {
            new IconEntry
            {
                Icon = IconName.DocumentPdf,
                Tint = Color.FromRgb(209, 52, 56),
                Keywords = new[]
                {
                    StringResources.Lookup(2038895520), StringResources.Lookup(2038940356), StringResources.Lookup(2038940406), StringResources.Lookup(2038940394)
                }
            },
            new IconEntry
            {
                Icon = IconName.DocumentTable,
                Tint = Color.FromRgb(16, 124, 65),
                Keywords = new[]
                {
                    StringResources.Lookup(2038911853), StringResources.Lookup(2038907233), StringResources.Lookup(2038911740), StringResources.Lookup(2038937681),
                    StringResources.Lookup(2038940385), StringResources.Lookup(2038911757), StringResources.Lookup(2038921226), StringResources.Lookup(2038907079),
                    StringResources.Lookup(2038937668), StringResources.Lookup(2038911843), StringResources.Lookup(2038911881), StringResources.Lookup(2038940439),
                    StringResources.Lookup(2038922038), StringResources.Lookup(2038940425), StringResources.Lookup(2038940473), StringResources.Lookup(2038911035),
                    StringResources.Lookup(2038911908), StringResources.Lookup(2038910995), StringResources.Lookup(2038940453)
                }
            },
            new IconEntry
            {
                Icon = IconName.SlideText,
                Tint = Color.FromRgb(196, 62, 28),
                Keywords = new[]
                {
                    StringResources.Lookup(2038911351), StringResources.Lookup(2038911073), StringResources.Lookup(2038911146), StringResources.Lookup(2038911376),
                    StringResources.Lookup(2038911219), StringResources.Lookup(2038921594), StringResources.Lookup(2038911394), StringResources.Lookup(2038911285),
                    StringResources.Lookup(2038922774), StringResources.Lookup(2038911479), StringResources.Lookup(2038912536), StringResources.Lookup(2038912562),
                    StringResources.Lookup(2038940507), StringResources.Lookup(2038940488), StringResources.Lookup(2038937640)
                }
            },
            new IconEntry
            {
                Icon = IconName.Image,
                Tint = Color.FromRgb(135, 100, 184),
                Keywords = new[]
                {
                    StringResources.Lookup(2038895487), StringResources.Lookup(2038895432), StringResources.Lookup(2038895540), StringResources.Lookup(2038897946),
                    StringResources.Lookup(2038897892), StringResources.Lookup(2038895509), StringResources.Lookup(2038895518), StringResources.Lookup(2038897926),
                    StringResources.Lookup(2038897860), StringResources.Lookup(2038897902), StringResources.Lookup(2038897980), StringResources.Lookup(2038897970),
                    StringResources.Lookup(2038940542), StringResources.Lookup(2038897960), StringResources.Lookup(2038940532), StringResources.Lookup(2038898011),
                    StringResources.Lookup(2038940522), StringResources.Lookup(2038940512), StringResources.Lookup(2038940567), StringResources.Lookup(2038940557),
                    StringResources.Lookup(2038940547), StringResources.Lookup(2038940601), StringResources.Lookup(2038940591), StringResources.Lookup(2038919562),
                    StringResources.Lookup(2038897915), StringResources.Lookup(2038940581), StringResources.Lookup(2038940632), StringResources.Lookup(2038940623),
                    StringResources.Lookup(2038923977), StringResources.Lookup(2038907401)
                }
            },
            new IconEntry
            {
                Icon = IconName.Mail,
                Tint = Color.FromRgb(0, 120, 212),
                Keywords = new[]
                {
                    StringResources.Lookup(2038907243), StringResources.Lookup(2038940671), StringResources.Lookup(2038940661), StringResources.Lookup(2038940648),
                    StringResources.Lookup(2038939679), StringResources.Lookup(2038907450), StringResources.Lookup(2038939663)
                }
            },
            new IconEntry
            {
                Icon = IconName.Code,
                Tint = Color.FromRgb(3, 131, 135),
                Keywords = new[]
                {
                    StringResources.Lookup(2038895499), StringResources.Lookup(2038895550), StringResources.Lookup(2038939650), StringResources.Lookup(2038939702),
                    StringResources.Lookup(2038939690), StringResources.Lookup(2038939680), StringResources.Lookup(2038939734), StringResources.Lookup(2038911579),
                    StringResources.Lookup(2038899615), StringResources.Lookup(2038939725), StringResources.Lookup(2038939775), StringResources.Lookup(2038939762),
                    StringResources.Lookup(2038939753), StringResources.Lookup(2038911584), StringResources.Lookup(2038939804)
                }
            },
            new IconEntry
            {
                Icon = IconName.DocumentText,
                Tint = Color.FromRgb(97, 97, 97),
                Keywords = new[]
                {
                    StringResources.Lookup(2038895530), StringResources.Lookup(2038898063), StringResources.Lookup(2038937657), StringResources.Lookup(2038939790),
                    StringResources.Lookup(2038939783)
                }
            },
            new IconEntry
            {
                Icon = IconName.Document,
                Tint = Color.FromRgb(24, 90, 189),
                Keywords = new[]
                {
                    StringResources.Lookup(2038910306), StringResources.Lookup(2038910180), StringResources.Lookup(2038910271), StringResources.Lookup(2038910341),
                    StringResources.Lookup(2038910290), StringResources.Lookup(2038921926), StringResources.Lookup(2038910428), StringResources.Lookup(2038910457),
                    StringResources.Lookup(2038911517), StringResources.Lookup(2038939837), StringResources.Lookup(2038920700)
                }
            },
        };

        // Uses the same Document glyph as the last profile but the grey of the DocumentText
        // profile. It therefore gets its own cache key and renders as a grey page rather than a
        // blue one.
        DefaultProfile = new IconEntry
        {
            Icon = IconName.Document,
            Tint = Color.FromRgb(97, 97, 97)
        };

        Cache = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);
    }

    public static ImageSource GetIcon(string fileName)
    {
        IconEntry profile = GetProfile(fileName);
        // The separator keeps the icon name and the colour apart in the key. Color.ToString gives
        // #AARRGGBB text, so the DocumentPdf tint 209,52,56 becomes #FFD13438.
        string key = profile.Icon.ToString() + StringResources.Lookup(2038937947) + profile.Tint.ToString();

        if (!Cache.TryGetValue(key, out ImageSource icon))
        {
            SolidColorBrush brush = new SolidColorBrush(profile.Tint);
            // A frozen brush cannot be modified afterwards and can be used from any thread, so the
            // cached image cannot be changed through it.
            brush.Freeze();
            icon = IconFactory.Create(profile.Icon, brush, true);
            Cache[key] = icon;
        }

        return icon;
    }

    public static Color GetColor(string fileName)
    {
        // Returns the same tint that GetIcon would use, without building or caching any image.
        return GetProfile(fileName).Tint;
    }

    private static IconEntry GetProfile(string fileName)
    {
        // Null, empty or blank input goes straight to the grey fallback, so neither public method
        // throws on it.
        if (string.IsNullOrWhiteSpace(fileName))
            return DefaultProfile;

        // Trims, strips every leading dot, then lowercases. For example, "  ..Xyz " becomes "xyz",
        // so ".XYZ", "xyz" and "XYZ" all resolve alike.
        string normalized = fileName.Trim().TrimStart('.').ToLowerInvariant();

        int parameterStart = normalized.IndexOf('(');
        // Cuts a trailing parenthesised part off a format label: in "xyz (v2)" the '(' is at index
        // 4, so the text becomes "xyz". The > 0 test leaves text that starts with '(' unchanged
        // instead of reducing it to an empty string.
        if (parameterStart > 0)
            normalized = normalized.Substring(0, parameterStart).Trim();

        // The exact pass runs over every profile before any prefix test, so an exact keyword in a
        // later profile beats a prefix hit in an earlier one.
        foreach (IconEntry profile in Profiles)
        {
            foreach (string extension in profile.Keywords)
            {
                if (normalized == extension)
                    return profile;
            }
        }

        foreach (IconEntry profile in Profiles)
        {
            foreach (string extension in profile.Keywords)
            {
                // Prefix fallback for longer names. With keyword "abc", the input "abcd" matches
                // here when no keyword equals "abcd". Keywords shorter than three characters only
                // ever match exactly, because a one- or two-letter prefix would catch many
                // unrelated names.
                if (extension.Length >= 3 && normalized.StartsWith(extension, StringComparison.Ordinal))
                    return profile;
            }
        }

        // Reached when neither pass finds a keyword.
        return DefaultProfile;
    }
}
