/*
 * Stores the quick-convert profiles and their on/off switch in one JSON file beside the saved
 * conversion settings. Like ConversionSettingsStore, every read goes back to the file and every
 * change writes the whole content and then raises Changed.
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
    public static class QuickConverts
    {
        private readonly static ILog logger = LogManager.GetLogger(typeof(QuickConverts));

        public static event EventHandler Changed;

        public static IEnumerable<string> AllFormats => DocConversionAction.GetAnyFormatTypes();

        public static IEnumerable<string> Colours => new[] { "#0078D4", "#107C10", "#D83B01", "#8764B8", "#038387", "#C239B3" };

        public static IEnumerable<string> DefaultFormats => new[] { StringResources.Lookup(2038895520) };

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            StringResources.Lookup(2038909646), "QuickConverts.json");

        // Whether the drop targets are shown; off until switched on.
        public static bool Enabled
        {
            get { return Load().Enabled; }
            set
            {
                Contents c = Load();
                c.Enabled = value;
                Write(c);
            }
        }

        public static List<QuickConvertProfile> All => Load().Profiles;

        // A new enabled profile, named by its number from 1, with the next colour and the
        // default formats.
        public static QuickConvertProfile Add(Func<int, string> nameForIndex)
        {
            Contents c = Load();
            QuickConvertProfile profile = new QuickConvertProfile
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = nameForIndex(c.Profiles.Count + 1),
                Enabled = true,
                Colour = Colours.ElementAt(c.Profiles.Count % Colours.Count()),
                Formats = DefaultFormats.ToList()
            };
            c.Profiles.Add(profile);
            Write(c);
            return profile;
        }

        // Replaces the stored profile with the same Id, or adds it.
        public static void Save(QuickConvertProfile profile)
        {
            Contents c = Load();
            int index = c.Profiles.FindIndex(p => p.Id == profile.Id);
            if (index < 0)
                c.Profiles.Add(profile);
            else
                c.Profiles[index] = profile;
            Write(c);
        }

        public static void Remove(string id)
        {
            Contents c = Load();
            if (c.Profiles.RemoveAll(p => p.Id == id) > 0)
                Write(c);
        }

        /// <summary>
        /// The shape of the JSON file.
        /// </summary>
        private class Contents
        {
            public bool Enabled { get; set; }
            public List<QuickConvertProfile> Profiles { get; set; } = new List<QuickConvertProfile>();
        }

        private static Contents Load()
        {
            try
            {
                // Unreadable content is logged and read as empty, as in ConversionSettingsStore.
                Contents c = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Contents>(File.ReadAllText(FilePath)) : null;
                return c?.Profiles != null ? c : new Contents { Enabled = c?.Enabled ?? false };
            }
            catch (Exception ex)
            {
                logger.Error("Could not read the quick-convert profiles from " + FilePath, ex);
                return new Contents();
            }
        }

        private static void Write(Contents c)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(c, Formatting.Indented));
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }
}
