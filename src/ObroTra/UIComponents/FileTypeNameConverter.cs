/*
 * Turns a file type's internal name into display text for bindings. Only the catch-all key is
 * translated; every other name is shown as it is.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ObroTra.BaseTools.Rules.Actions;

namespace ObroTra.UIComponents
{
    /// <summary>Converts a file type's internal name to its display name for binding.</summary>
    public sealed class FileTypeNameConverter : IValueConverter
    {
        /// <summary>Creates the converter instance that is referenced in XAML.</summary>
        public FileTypeNameConverter()
        {
        }

        /// <summary>The display name of the given type's name.</summary>
        public static string NameOf(string type)
        {
            // Compared exactly with ==, so only the precise ALL_KEY value gets the translated
            // label.
            return type == DocConversionAction.ALL_KEY ? Localizer.Translate("fileTypeAll") : type;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not strings, null included, pass through unchanged.
            return value is string type ? NameOf(type) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
