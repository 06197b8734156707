/*
 * Holds the user's explorer menu choices and stores them as JSON in the program's settings. Load
 * reads the stored JSON and fills in missing lists, and Save writes the Stamp JSON.
 * ExplorerContextMenu.RegisterIfChanged compares the same Stamp to decide whether the registry
 * needs rewriting, so a change to any public property, Preset and AskPreset included, counts.
 */
using System;
using System.Collections.Generic;

namespace ObroTra.ShellIntegration
{
    /// <summary>
    /// What the explorer menu shows: whether it is on at all, which source types are left out and
    /// which formats each source type lists. Stored as JSON in the program's settings.
    /// </summary>
    public class ExplorerMenuSettings
    {
        /// <summary>
        /// Name of the stored setting, shared by Load and Save.
        /// </summary>
        const string Setting = "ExplorerMenu";

        /// <summary>Whether the explorer menu entries exist at all.</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>The chosen preset.</summary>
        public string Preset { get; set; } = string.Empty;

        /// <summary>The source types turned off in the menu.</summary>
        public List<string> OffTypes { get; set; } = new List<string>();

        /// <summary>Each source type's own list of formats, the usual choices where there are none.</summary>
        public Dictionary<string, List<string>> Formats { get; set; } = new Dictionary<string, List<string>>();

        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ExplorerMenuSettings));

        /// <summary>Whether to ask for the preset each time.</summary>
        public bool AskPreset { get; set; }

        /// <summary>The saved settings — everything on when there are none.</summary>
        public static ExplorerMenuSettings Load()
        {
            var json = RegistrySettings.ReadStringOrDefault(Setting, false);
            // A missing or empty value falls through to the defaults below.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    var loaded = Newtonsoft.Json.JsonConvert.DeserializeObject<ExplorerMenuSettings>(json);
                    // A stored JSON null deserializes to null here and also falls back to
                    // defaults.
                    if (loaded != null)
                    {
                        // Lists stored as null are replaced, so BuildMenus can use OffTypes and
                        // Formats without null checks.
                        if (loaded.OffTypes == null)
                        {
                            loaded.OffTypes = new List<string>();
                        }
                        if (loaded.Formats == null)
                        {
                            // This dictionary, like a deserialized one, compares keys
                            // case-sensitively, and BuildMenus looks them up by lowercase slug.
                            loaded.Formats = new Dictionary<string, List<string>>();
                        }
                        return loaded;
                    }
                }
                catch (Exception exc)
                {
                    // Unreadable JSON is logged and replaced by defaults, so Load does not throw
                    // for bad content.
                    logger.Error("Reading the explorer menu settings failed", exc);
                }
            }
            return new ExplorerMenuSettings();
        }

        /// <summary>Writes the settings.</summary>
        public void Save()
        {
            try
            {
                // The stored value is Stamp, so what is saved is exactly what Load deserializes.
                RegistrySettings.SendSettings(Setting, Stamp, false);
            }
            catch (Exception exc)
            {
                // Errors are only logged; the caller is not told the save failed.
                logger.Error("Saving the explorer menu settings failed", exc);
            }
        }

        /// <summary>These settings' content as JSON, used to store them and to see whether they
        /// changed.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Stamp { get {
            // JsonIgnore keeps this property out of its own JSON. Lists and dictionary entries are
            // written in their current order, so the same choices in another order give a
            // different stamp.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        } }
    }
}
