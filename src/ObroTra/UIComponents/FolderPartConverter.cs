/*
 * Splits a bound path into its folder part or its last name for display in one-way bindings.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace ObroTra.UIComponents
{
    /// <summary>
    /// Splits a bound path: with the parameter "back" it gives the folder part, otherwise the last
    /// name in the path.
    /// </summary>
    public sealed class FolderPartConverter : IValueConverter
    {
        /// <summary>Creates the converter instance that is referenced in XAML.</summary>
        public FolderPartConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Trailing separators are trimmed first, so a folder path such as C:\Docs\ gives Docs
            // rather than an empty name. Null or non-string values become empty.
            string path = (value as string ?? string.Empty).TrimEnd('\\', '/');
            if (path.Length == 0)
            {
                return string.Empty;
            }
            // Example: C:\Docs\Report.docx gives Report.docx, and with "back" it gives C:\Docs.
            string file = Path.GetFileName(path);
            if (string.IsNullOrEmpty(file))
            {
                // When no name is left, as with a bare drive such as C:, the folder part is empty
                // and the name part is the original, untrimmed value.
                return (string)parameter == "back" ? string.Empty : value;
            }
            // The parameter is cast to string, so a non-string parameter throws and a null one
            // selects the name. GetDirectoryName can return null for a root, hence the fallback.
            return (string)parameter == "back" ? (Path.GetDirectoryName(path) ?? string.Empty) : file;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
