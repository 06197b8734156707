/*
 * Turns a bound file type into its icon through FileIcons.GetIcon, for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObroTra.UIComponents
{
    /// <summary>Converts a file type to its icon for binding.</summary>
    public sealed class FileTypeIconConverter : IValueConverter
    {
        /// <summary>Creates the converter instance that is referenced in XAML.</summary>
        public FileTypeIconConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a string reaches GetIcon as null.
            return FileIcons.GetIcon(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; writing back throws.
            throw new NotSupportedException();
        }
    }
}
