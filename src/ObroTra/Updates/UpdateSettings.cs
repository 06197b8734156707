/*
 * Update-check preferences stored as indented JSON in Updates.json inside a given folder. Load
 * falls back to defaults when the file is absent or unreadable, and it remembers the path; Save
 * writes a side file and swaps it in.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace ObroTra.Updates
{
    public sealed class UpdateSettings
    {
        public const string FILE_NAME = "Updates.json";

        /// <summary>
        /// Private, so Json.NET leaves it out of the stored file.
        /// </summary>
        string m_path;

        public bool Enabled { get; set; } = true;
        public DateTime? LastCheckUtc { get; set; }
        public string SkippedVersion { get; set; }
        public string BannerDismissedFor { get; set; }
        public string LastManifest { get; set; }

        public string ManifestUrl { get; set; }

        /// <summary>
        /// Always null while TestOverridesAllowed is false, though ManifestUrl still round-trips
        /// through the file.
        /// </summary>
        [JsonIgnore]
        public string ManifestUrlOverride => TestOverridesAllowed && !string.IsNullOrWhiteSpace(ManifestUrl) ? ManifestUrl : null;

        public bool AllowUnsigned { get; set; }

        /// <summary>
        /// Likewise always false while TestOverridesAllowed is false.
        /// </summary>
        [JsonIgnore]
        public bool UnsignedAccepted => TestOverridesAllowed && AllowUnsigned;

        //  must not be switchable at runtime
        public static bool TestOverridesAllowed => false;

        public static UpdateSettings Load(string folder)
        {
            // A null folder gives a null path, and then Save does nothing.
            var path = folder == null ? null : Path.Combine(folder, FILE_NAME);
            UpdateSettings settings = null;

            if (path != null && File.Exists(path))
            {
                try
                {
                    settings = JsonConvert.DeserializeObject<UpdateSettings>(File.ReadAllText(path));
                }
                catch (Exception)
                {
                    // Invalid JSON is handled like a missing file; a file holding only null also
                    // deserializes to null and gets defaults.
                    settings = null;
                }
            }

            settings = settings ?? new UpdateSettings();
            settings.m_path = path;
            return settings;
        }

        public void Save()
        {
            if (m_path == null)
            {
                return;
            }

            // Locking on the instance keeps concurrent Save calls from writing the same side file
            // at once. Exceptions here are not caught and reach the caller.
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_path));
                var temp = m_path + ".new";
                File.WriteAllText(temp, JsonConvert.SerializeObject(this, Formatting.Indented));

                if (File.Exists(m_path))
                {
                    // A null backup name means File.Replace keeps no copy of the old file.
                    File.Replace(temp, m_path, null);
                }
                else
                {
                    File.Move(temp, m_path);
                }
            }
        }
    }
}
