/*
 * Read-only snapshot of a ConversionEntry for display: name, enabled flag, source folder and type,
 * target folder and type.
 */
using System.Windows;
using System.Windows.Controls;
using ObroTra.Conversions;

namespace ObroTra.UIComponents
{
    public class WatchRow
    {
        public WatchRow(ConversionEntry entry)
        {
            // A blank name falls back to ConversionEntry.DefaultName.
            Name = string.IsNullOrWhiteSpace(entry.Name) ? ConversionEntry.DefaultName(entry) : entry.Name;
            Enabled = entry.Enabled;
            FromDir = entry.ConversionSource.GetSingleDir();
            FromType = entry.ConversionDetail.ConvertFromType;
            ToDir = entry.ConvertToDir;
            ToType = entry.ConversionDetail.ConvertToType;
        }

        public string Name { get; }
        public bool Enabled { get; }
        public string FromDir { get; }
        public string FromType { get; }
        public string ToDir { get; }
        public string ToType { get; }

        /// <summary>
        /// Shows source folder, target type and target folder; the source type is left out.
        /// </summary>
        public override string ToString() => Localizer.FormatText("{0} -> {1} -> {2}", new object[] { FromDir, ToType, ToDir });
        /// <summary>
        /// Compares only folders and types, so entries that differ only in name or enabled state
        /// still match.
        /// </summary>
        public bool Matches(ConversionEntry entry) => FromDir == entry.ConversionSource.GetSingleDir()
            && FromType == entry.ConversionDetail.ConvertFromType
            && ToDir == entry.ConvertToDir
            && ToType == entry.ConversionDetail.ConvertToType;
    }
}
