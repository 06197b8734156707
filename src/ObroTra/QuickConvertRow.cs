/*
 * Builds a read-only display row from a quick-convert profile, working out the brush, the icon,
 * the format list and the folder texts once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using ObroTra.Conversions;

namespace ObroTra
{
    /// <summary>
    /// How a tool shows on the list: its own colour, its outputs and what it will do with the files, all
    /// worked out once so the picture is cheap to remake when it is scrolled past.
    /// </summary>
    public sealed class QuickConvertRow
    {
        private const int ShownFormats = 7;

        public QuickConvertRow(QuickConvertProfile profile)
        {
            Profile = profile;
            // Enabled is copied here, while Name reads the profile each time it is asked for; a
            // changed profile needs a new row to show its other values.
            Enabled = profile.Enabled;

            // ConvertFromString throws on a colour text it cannot read, so a profile with a bad
            // colour cannot become a row.
            Color colour = (Color)ColorConverter.ConvertFromString(profile.Colour);
            Ring = new SolidColorBrush(colour);
            Icon = IconFactory.Create(IconName.DocumentArrowRight, Ring, true);

            Formats = profile.Formats.Take(ShownFormats).ToList();
            // With 10 formats, seven are listed and the extra text counts the other 3; with seven
            // or fewer it is empty.
            MoreFormats = profile.Formats.Count > ShownFormats
                ? Localizer.FormatText("changes to {0} more formats", new object[] { profile.Formats.Count - ShownFormats })
                : string.Empty;
            Summary = Localizer.FormatText("Changes each file to {0} format", new object[] { profile.Formats.Count });

            Preset = string.IsNullOrEmpty(profile.SettingsName)
                ? Localizer.Translate("no preset is chosen yet") : profile.SettingsName;

            string folder = (profile.SaveIn ?? string.Empty).TrimEnd('\\', '/');
            SaveIn = folder.Length == 0 ? Localizer.Translate("(no folder chosen yet)") : profile.SaveIn;
            // For "D:\Out\PDF\" the name is "PDF" and the parent is "D:\Out". A drive root such as
            // "D:\" has no name part, so the trimmed "D:" is shown instead.
            SaveName = folder.Length == 0
                ? Localizer.Translate("(no folder chosen yet)")
                : Path.GetFileName(folder) is string name && name.Length > 0 ? name : folder;
            SaveParent = folder.Length == 0 ? string.Empty : Path.GetDirectoryName(folder) ?? string.Empty;
        }

        public QuickConvertProfile Profile { get; }

        public bool Enabled { get; }

        public string Name { get { return Profile.Name; } }

        public Brush Ring { get; }

        public ImageSource Icon { get; }

        public string Summary { get; }

        public List<string> Formats { get; }

        public string MoreFormats { get; }

        public string Preset { get; }

        public string SaveIn { get; }

        public string SaveName { get; }

        public string SaveParent { get; }
    }
}
