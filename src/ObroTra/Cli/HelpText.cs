using System.Text;

namespace ObroTra.Cli
{
    /// <summary>
    /// The command line's usage text. Commands and options are printed under the names that
    /// CommandLineParser reads.
    /// </summary>
    public static class HelpText
    {
        private static readonly int[][] Commands =
        {
            new[] { 2038900933 }, new[] { 2038900983 }, new[] { 2038900969 }, new[] { 2038901019 }
        };

        private static readonly string[] CommandHelp =
        {
            "<paths...>  convert files and folders (needs the target type option)",
            "[type|file]  list the conversion types, or the targets of one type or file",
            "show the licence",
            "show this text"
        };

        private static readonly int[] Options =
        {
            2038900178, 2038900169, 2038901735, 2038900114, 2038900221, 2038900195, 2038901311, 2038900206, 2038901333,
            2038901397, 2038901501, 2038901474, 2038901297, 2038901265, 2038901596, 2038901552, 2038900098, 2038901283,
            2038901316, 2038900130, 2038901348, 2038901439, 2038901658, 2038901680, 2038900146, 2038901620, 2038901515,
            2038901717, 2038901576, 2038901417, 2038901459, 2038901756, 2038901639, 2038900747, 2038900066
        };

        private static readonly string[] OptionHelp =
        {
            "<type>  target type", "<folder>  output folder", "remove PDF restrictions", "search subfolders and keep them under the output folder",
            "write flat into the output folder", "replace existing outputs", "quiet: print no converted files",
            "print one JSON line per file", "<name>  use saved settings", "<1-100>  image quality", "<20-1000>  image resolution",
            "<name>  image compression", "<range>  page range", "<size>  PDF page size", "<orientation>  PDF orientation",
            "fit PDF to page", "PDF margins", "<text>  PDF title", "<text>  PDF author", "<text>  PDF subject", "<text>  PDF keywords",
            "<name>  CSV delimiter", "<name>  CSV encoding", "first sheet only", "autofit spreadsheet rows and columns",
            "skip e-mail header", "skip e-mail attachments", "recycle the originals", "<folder>  move the originals",
            "<password>  password to open", "<password>  user password", "<password>  owner password",
            "<algorithm>  encryption algorithm", "remove PDF signatures", "print the version"
        };

        /// <param name="listOptions">Adds the options with what each one does.</param>
        /// <param name="listTypes">Adds the conversion types.</param>
        public static string CliUsage(bool listOptions, bool listTypes)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Usage: ObroTraConverter.exe " + StringResources.Lookup(2038937575) + " <command> [options]");
            text.AppendLine("Commands:");
            for (int i = 0; i < Commands.Length; i++)
                text.AppendLine("  " + StringResources.Lookup(Commands[i][0]) + " " + CommandHelp[i]);
            if (listOptions)
            {
                text.AppendLine("Options:");
                for (int i = 0; i < Options.Length; i++)
                    text.AppendLine("  " + StringResources.Lookup(Options[i]) + " " + OptionHelp[i]);
            }
            if (listTypes)
                text.AppendLine("Types: " + string.Join(", ", ObroTra.BaseTools.Rules.Actions.DocConversionAction.GetAllTypes()));
            return text.ToString();
        }
    }
}
