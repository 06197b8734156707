/*
 * Keeps the in-memory list of conversion entries, switches their folder watchers on or off, and
 * stores the list as JSON in the user's application data folder. Every change (add, remove,
 * replace, enable) updates the list and then rewrites the whole file through SaveEntries.
 * LoadEntries replaces the list from that file, upgrades entries that only stored a source folder,
 * and starts watching each entry. The two callbacks given to the constructor reach every entry
 * created here or started through Watch, so entries read from JSON get them too. A registry value
 * acts as a global switch that Watch checks before any entry watches.
 */
using ObroTra.Conversions;
using log4net;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObroTra
{
    public class ConversionManager
    {
        private readonly static ILog logger = LogManager.GetLogger(typeof(ConversionManager));

        /// <summary>
        /// Handed to every entry when it starts watching or is created by CreateNewEntry, so all
        /// entries report through the same owner.
        /// </summary>
        private ConversionUpdateHandler convUpdate;
        private ConversionCountHandler convCountUpdate;
        private readonly ConversionSettingsStore settings;

        public ConversionSettingsStore Settings => settings;

        /// <summary>
        /// Shared by reference: GetConversions returns this same object, and LoadEntries swaps in a
        /// new list object.
        /// </summary>
        private List<ConversionEntry> conversions = new List<ConversionEntry>();
        public ConversionManager(
            ConversionUpdateHandler convUpdate, 
            ConversionCountHandler convCountUpdate,
            ConversionSettingsStore settings = null)
        {
            this.convUpdate = convUpdate;
            this.convCountUpdate = convCountUpdate;
            // Without a store from the caller, one at its default path is used.
            this.settings = settings ?? new ConversionSettingsStore();
        }

        public List<ConversionEntry> GetConversions()
        {
            return conversions;
        }

        public ConversionEntry SearchConversion(string fromDir, string fromType, string toDir, string toType)
        {
            foreach (ConversionEntry conversionEntry in GetConversions())
            {
                // Uses exact, case-sensitive string comparison on source folder, source type,
                // target folder and target type, and returns the first hit or null. Sources that
                // are not a folder watch have a null single folder, so they only match a null
                // fromDir.
                if (conversionEntry.ConversionSource.GetSingleDir() == fromDir
                    && conversionEntry.ConversionDetail.ConvertFromType == fromType
                    && conversionEntry.ConvertToDir == toDir
                    && conversionEntry.ConversionDetail.ConvertToType == toType)
                    return conversionEntry;
            }

            return null;
        }


        // Master switch for the folder watchers of all conversions.
        public static bool WatchesOn
        {
            // Any stored text other than exactly False counts as on, so watches stay on unless the
            // value is explicitly False.
            get => RegistrySettings.ReadStringOrDefault(StringResources.Lookup(2038909627), false) != "False";
            set => RegistrySettings.SendSettings(StringResources.Lookup(2038909627), value ? "True" : "False", false);
        }

        public void Watch(ConversionEntry entry)
        {
            // Both the global switch and the entry's own flag must be on; otherwise its watchers
            // are stopped, so calling this again after either flag changes brings the watchers in
            // line.
            if (WatchesOn && entry.Enabled)
                entry.StartWatching(convUpdate, convCountUpdate);
            else
                entry.StopWatching();
        }

        public void WatchAll()
        {
            foreach (ConversionEntry entry in conversions)
                Watch(entry);
        }

        // A disabled entry stops watching; it stays in the list and persists.
        public void SetEnabled(ConversionEntry entry, bool enabled)
        {
            entry.Enabled = enabled;
            Watch(entry);
            SaveEntries();
        }

        public void AddConversion(ConversionEntry entry)
        {
            // Watching starts before the entry joins the list and the file.
            Watch(entry);
            conversions.Add(entry);
            SaveEntries();
        }

        internal void RemoveConversion(ConversionEntry entry)
        {
            entry.StopWatching(); // otherwise orphan watchers keep consuming CPU
            conversions.Remove(entry);
            SaveEntries();
        }

        internal void ReplaceConversion(ConversionEntry entry, int index)
        {
            // The index must be inside the list; otherwise the indexer throws
            // ArgumentOutOfRangeException before anything is saved. The replaced entry stops
            // watching, as a removed one does.
            conversions[index].StopWatching();
            conversions[index] = entry;
            SaveEntries();
        }

        private void SaveEntries()
        {
            try
            {
                // The whole list is written each time; members marked JsonIgnore, such as
                // KeepExistingFiles and SourceRoots, are not stored.
                string dataAsJson = JsonConvert.SerializeObject(conversions);
                string baseFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.Lookup(2038909646));
                logger.Info("Save Base path: " + baseFilePath);
                Directory.CreateDirectory(baseFilePath);
                string filePath = Path.Combine(baseFilePath, StringResources.Lookup(2038909665));
                logger.Info("Save File path: " + filePath);
                File.WriteAllText(filePath, dataAsJson);
            }
            catch (Exception e)
            {
                // Failures are only logged; callers get no signal and the in-memory list keeps the
                // change.
                logger.Error("Exception when Save Conversion", e);
            }

            return;
        }



        public void LoadEntries()
        {
            try
            {
                string baseFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.Lookup(2038909646));
                logger.Info("Load Base path:" + baseFilePath);
                Directory.CreateDirectory(baseFilePath);
                string filePath = Path.Combine(baseFilePath, StringResources.Lookup(2038909665));
                logger.Info("Load File Path:" + filePath);
                // A missing file throws here and lands in the catch, leaving the current list as
                // it was. An empty file or JSON null reads as an empty list.
                string data = File.ReadAllText(filePath);
                conversions = JsonConvert.DeserializeObject<List<ConversionEntry>>(data) ?? new List<ConversionEntry>();

                // Old entries only stored a source folder; it is rebuilt into a source.
                bool changed = false;
                foreach (ConversionEntry entry in conversions)
                {
                    if (entry.ConversionSource == null)
                    {
                        entry.ConversionSource = new ConversionSource();
                        entry.ConversionSource.SourceType = ConversionSourceType.DIRECTORY_WATCH;
                        entry.ConversionSource.SourcePaths = new List<string>() { entry.ConvertFromDir };
                        changed = true;
                    }
                    // An entry whose options carry a PDF password also causes the file to be
                    // written again.
                    if (entry.ConversionDetail?.PdfSecurity?.HasPasswordSet() == true)
                        changed = true;
                    // Entries built from JSON have no callbacks; Watch hands them the manager's
                    // callbacks when it starts their watchers.
                    Watch(entry);
                }

                if (changed)
                    SaveEntries();
            }
            catch (Exception e)
            {
                // Any failure, including a first run with no file, is logged and swallowed;
                // entries handled before the failure keep their watchers.
                logger.Error("Exception when Load Conversion", e);
            }

            return;
        }

        public ConversionEntry CreateNewEntry()
        {
            // The new entry is neither listed nor watched until it goes through AddConversion.
            return new ConversionEntry(convUpdate, convCountUpdate);
        }

        /// <summary>
        /// Receives the number of conversions running across all entries, after each start and each
        /// finish.
        /// </summary>
        public delegate void ConversionCountHandler(int count);

        public delegate void ConversionUpdateHandler(string inputFile, string outputFile, string status);
    }
}
