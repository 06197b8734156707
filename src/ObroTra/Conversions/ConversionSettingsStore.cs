/*
 * Stores reusable conversion options in one JSON file: an optional default set plus sets saved
 * under names. Every read goes back to the file through Load, and every change loads, edits and
 * writes the whole content through Write, so no state is cached between calls. Names are trimmed
 * and matched without regard to case, and the reserved default name always goes to the Default
 * slot. Stored options are stripped of their formats and file name, and Write swaps the file in
 * whole and then raises Changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObroTra.BaseTools.Rules.Actions;
using log4net;
using Newtonsoft.Json;

namespace ObroTra.Conversions
{
    // Saved conversion options: one default plus any number of named settings.
    public class ConversionSettingsStore
    {
        private readonly static ILog logger = LogManager.GetLogger(typeof(ConversionSettingsStore));

        // Reserved name: the default settings.
        public const string DefaultName = "Default";
        public const int MaxNameLength = 60;

        private readonly string filePath;
        public ConversionSettingsStore(string filePath = null)
        {
            // The default path shares the application data folder that ConversionManager uses for
            // its conversion list.
            this.filePath = filePath ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                StringResources.Lookup(2038909646), StringResources.Lookup(2038909024));
        }

        public string FilePath => filePath;

        // Fires after every change written to the file, so open windows can refresh their
        // views.
        public event EventHandler Changed;

        public static bool IsDefaultName(string name)
        {
            // Example: " default " trims and matches Default ignoring case; null counts as empty
            // text.
            return string.Equals((name ?? string.Empty).Trim(), DefaultName, StringComparison.OrdinalIgnoreCase);
        }

        // Null when the name is usable, otherwise the reason: empty, too long, or the
        // reserved default name.
        public static string CheckName(string name)
        {
            // Checks run in order on the trimmed name, so a blank name reports empty and a 61
            // character name reports too long before the reserved check.
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0)
                return Localizer.Translate(StringResources.Lookup(2038909059));
            if (name.Length > MaxNameLength)
                return Localizer.FormatText(StringResources.Lookup(2038909096), new object[] { MaxNameLength });
            if (IsDefaultName(name))
                return Localizer.FormatText(StringResources.Lookup(2038909135), new object[] { DefaultName });
            return null;
        }

        public ConversionDetail GetDefault()
        {
            return Load().Default;
        }

        public List<string> GetNames()
        {
            // Sorted ignoring case in the current culture; the default set never appears because
            // Load drops it from Named.
            return Load().Named.Select(s => s.Name).OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        // "Default" gives the default options (fresh ones when nothing was saved yet).
        public ConversionDetail Get(string name)
        {
            Contents c = Load();
            // An unknown name gives null; only the default name has a fallback.
            if (IsDefaultName(name))
                return c.Default ?? ConversionFactory.DefaultDetail();
            NamedConversionSettings s = Find(c, name);
            return s?.Options;
        }

        public void SaveDefault(ConversionDetail options)
        {
            Contents c = Load(true);
            c.Default = OptionsOnly(options);
            Write(c);
        }

        // Removes the saved default options.
        public void ResetDefault()
        {
            Contents c = Load(true);
            c.Default = null;
            Write(c);
        }

        public void Save(string name, ConversionDetail options)
        {
            // Routing the reserved name here lets callers save through one method, since CheckName
            // would otherwise reject it.
            if (IsDefaultName(name))
            {
                SaveDefault(options);
                return;
            }
            string problem = CheckName(name);
            if (problem != null)
                throw new ArgumentException(problem, nameof(name));
            Contents c = Load(true);
            // Replaces any set whose trimmed name matches ignoring case, then stores the trimmed
            // name. Example: saving my pdf over My PDF leaves one set named my pdf.
            c.Named.RemoveAll(s => SameName(s.Name, name));
            c.Named.Add(new NamedConversionSettings { Name = name.Trim(), Options = OptionsOnly(options) });
            Write(c);
        }

        public bool Delete(string name)
        {
            Contents c = Load(true);
            // When no set matched, nothing is written and Changed does not fire.
            if (c.Named.RemoveAll(s => SameName(s.Name, name)) == 0)
                return false;
            Write(c);
            return true;
        }

        // Only the options: source and target types and the file name are set when the
        // settings are used.
        public static ConversionDetail OptionsOnly(ConversionDetail options)
        {
            // Works on a JSON copy, so the caller's options keep their formats and file name.
            ConversionDetail copy = Copy(options);
            copy.ConvertFromType = null;
            copy.ConvertToType = null;
            copy.SaveFilenameFormat = null;
            // Saved settings always carry a security section.
            if (copy.PdfSecurity == null)
                copy.PdfSecurity = new SecurityInfo { EncryptAlgo = string.Empty };
            return copy;
        }

        // True when every option the settings window edits matches.
        public static bool SameOptions(ConversionDetail a, ConversionDetail b)
        {
            // A missing security section compares like a fresh one.
            SecurityInfo sa = a.PdfSecurity ?? new SecurityInfo();
            SecurityInfo sb = b.PdfSecurity ?? new SecurityInfo();
            // Strings go through Same, so null and empty are equal. Page size, orientation, CSV
            // delimiter and encoding, and the after-converting step are compared by the names
            // their helpers return rather than by raw values. Example: page ranges " 1-3" and
            // "1-3" are equal after trimming.
            return a.ImageResolution == b.ImageResolution
                && a.ImageQuality == b.ImageQuality
                && Same(a.ImageCompression, b.ImageCompression)
                && a.CellsAutofitRowsColumns == b.CellsAutofitRowsColumns
                && a.PdfFitToPage == b.PdfFitToPage
                && a.PdfMargins == b.PdfMargins
                && a.EmailSkipHeader == b.EmailSkipHeader
                && a.EmailSkipAttachments == b.EmailSkipAttachments
                && Same(PageLayoutRules.GetPageSizeName(a.PdfPageSize), PageLayoutRules.GetPageSizeName(b.PdfPageSize))
                && Same(PageLayoutRules.GetOrientationName(a.PdfOrientation), PageLayoutRules.GetOrientationName(b.PdfOrientation))
                && Same(a.PdfTitle, b.PdfTitle) && Same(a.PdfAuthor, b.PdfAuthor)
                && Same(a.PdfSubject, b.PdfSubject) && Same(a.PdfKeywords, b.PdfKeywords)
                && Same((a.PageRange ?? string.Empty).Trim(), (b.PageRange ?? string.Empty).Trim())
                && Same(CsvSettings.MatchDelimiter(a.CsvDelimiter), CsvSettings.MatchDelimiter(b.CsvDelimiter))
                && Same(CsvSettings.MatchEncoding(a.CsvEncoding), CsvSettings.MatchEncoding(b.CsvEncoding))
                && a.CsvFirstSheetOnly == b.CsvFirstSheetOnly
                && Same(NameLookup.FindName(a.AfterConverting), NameLookup.FindName(b.AfterConverting))
                && Same((a.AfterConvertingFolder ?? string.Empty).Trim(), (b.AfterConvertingFolder ?? string.Empty).Trim())
                && sa.PdfRemoveCertificate == sb.PdfRemoveCertificate
                && sa.EncryptionEnabled == sb.EncryptionEnabled
                && sa.RemoveRestrictions == sb.RemoveRestrictions
                && Same(sa.EncryptAlgo, sb.EncryptAlgo)
                && Same(sa.EncryptUserPassword, sb.EncryptUserPassword)
                && Same(sa.EncryptOwnerPassword, sb.EncryptOwnerPassword)
                && Same(sa.DecryptPassword, sb.DecryptPassword);
        }

        private static bool Same(string a, string b)
        {
            // Ordinal, so case differences count; null equals empty.
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
        }

        public static ConversionDetail Copy(ConversionDetail options)
        {
            // A JSON round trip gives a deep copy; members Json.NET does not serialize are not
            // carried over.
            return JsonConvert.DeserializeObject<ConversionDetail>(JsonConvert.SerializeObject(options));
        }

        private static NamedConversionSettings Find(Contents c, string name)
        {
            return c.Named.FirstOrDefault(s => SameName(s.Name, name));
        }

        private static bool SameName(string a, string b)
        {
            // Trims both sides and ignores case in the current culture, unlike IsDefaultName,
            // which uses ordinal rules.
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The shape of the JSON file.
        /// </summary>
        internal class Contents
        {
            public ConversionDetail Default { get; set; }
            public List<NamedConversionSettings> Named { get; set; } = new List<NamedConversionSettings>();
        }

        private Contents Load(bool forChange = false)
        {
            try
            {
                // No file yet means no default and no named sets.
                if (!File.Exists(FilePath))
                    return new Contents();
                Contents c = JsonConvert.DeserializeObject<Contents>(File.ReadAllText(FilePath)) ?? new Contents();
                if (c.Named == null)
                    c.Named = new List<NamedConversionSettings>();
                // A named set carrying the reserved name is dropped on read, so the default only
                // comes from the Default slot.
                c.Named.RemoveAll(s => IsDefaultName(s.Name));
                return c;
            }
            catch (Exception ex) when (!forChange)
            {
                logger.Error($"Could not read conversion settings from {FilePath}", ex);
                // Unreadable or invalid files are logged and read as empty. A change reads with
                // forChange, so the error reaches its caller and the file is not overwritten.
                return new Contents();
            }
        }

        private void Write(Contents c)
        {
            // Unlike Load, failures here are not caught and reach the caller.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Write to a sibling file first and then swap it in, so a crash in the middle
            // cannot cut the settings file.
            string tmpPath = FilePath + ".tmp";
            File.WriteAllText(tmpPath, JsonConvert.SerializeObject(c, Formatting.Indented));
            // File.Replace needs an existing target, so the first save moves the temporary file
            // instead.
            if (File.Exists(FilePath))
                File.Replace(tmpPath, FilePath, null);
            else
                File.Move(tmpPath, FilePath);
            logger.Info("Saved conversion settings to " + FilePath);
            // Raised only after the file is in place.
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
