using System.Collections.Generic;
using ObroTra.BaseTools.Rules.Actions;
using Newtonsoft.Json;

namespace ObroTra.Conversions
{
    /// <summary>
    /// One quick-convert profile: a floating drop target that converts the files dropped on it to
    /// its formats.
    /// </summary>
    public class QuickConvertProfile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        // A colour text that ColorConverter reads, one of QuickConverts.Colours.
        public string Colour { get; set; }
        public List<string> Formats { get; set; } = new List<string>();
        // Empty: save beside the source.
        public string SaveIn { get; set; }
        public bool Recurse { get; set; }
        public bool PreserveFolders { get; set; }
        // The profile's own options; null means the named settings SettingsName.
        public ConversionDetail Options { get; set; }
        public string SettingsName { get; set; }
        public string LastFormat { get; set; }

        public QuickConvertProfile Copy()
        {
            // A JSON round trip, like ConversionSettingsStore.Copy, so the copy shares no list.
            return JsonConvert.DeserializeObject<QuickConvertProfile>(JsonConvert.SerializeObject(this));
        }
    }
}
