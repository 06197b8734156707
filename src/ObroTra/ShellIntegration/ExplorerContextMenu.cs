/*
 * Builds and writes per-user Explorer menus for the supported file types under HKCU
 * Software\Classes\SystemFileAssociations. BuildMenus groups Extensions by Slug and keeps only
 * source types that have a UsualTypes entry and are not turned off. For each one it takes the
 * user's own format list, or else the usual one, and filters it to what DocConversionAction can
 * produce. Register clears everything through Unregister and then turns those menus into registry
 * keys with the two WriteItem overloads. RegisterIfChanged wraps this in a lock and a stored
 * stamp, so starts with nothing changed skip the registry writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ObroTra.BaseTools.Rules.Actions;

namespace ObroTra.ShellIntegration
{
    /// <summary>
    /// Per-user Explorer context-menu entries on the supported file types. Each source type gets a
    /// cascading menu of the formats it can be converted to, an entry that opens the conversion with
    /// options and, optionally, an entry to change the settings before converting.
    /// </summary>
    public static class ExplorerContextMenu
    {
        public const int MaxCascadeItems = 16;

        /// <summary>Where RegisterIfChanged keeps the stamp of what it registered.</summary>
        const string StampKey = @"Software\AlriNor\ZendaZa", StampValue = "ExplorerMenuStamp";

        /// <summary>
        /// Caps the target formats in one menu. BuildMenus keeps the first 14 allowed entries of
        /// the format list, in list order, and Register numbers them 01 to 14, so two digits always
        /// suffice.
        /// </summary>
        public const int MaxConvertHereTypes = 14;

        /// <summary>The file extensions that get a menu.</summary>
        public static readonly string[] Extensions = new[]
        {
            StringResources.Lookup(2038894714), StringResources.Lookup(2038894761), StringResources.Lookup(2038912635), StringResources.Lookup(2038912623),
            StringResources.Lookup(2038894823), StringResources.Lookup(2038894874), StringResources.Lookup(2038894865), StringResources.Lookup(2038894845),
            StringResources.Lookup(2038894832), StringResources.Lookup(2038912703), StringResources.Lookup(2038894907), StringResources.Lookup(2038894892),
            StringResources.Lookup(2038894803), StringResources.Lookup(2038894790), StringResources.Lookup(2038894688), StringResources.Lookup(2038915858),
            StringResources.Lookup(2038915846), StringResources.Lookup(2038938561), StringResources.Lookup(2038894783), StringResources.Lookup(2038915898),
            StringResources.Lookup(2038915886), StringResources.Lookup(2038894743), StringResources.Lookup(2038894770), StringResources.Lookup(2038894705),
            StringResources.Lookup(2038894881), StringResources.Lookup(2038938613), StringResources.Lookup(2038938601), StringResources.Lookup(2038894932),
            StringResources.Lookup(2038937629), StringResources.Lookup(2038937617), StringResources.Lookup(2038894962), StringResources.Lookup(2038894974),
            StringResources.Lookup(2038895004), StringResources.Lookup(2038894982), StringResources.Lookup(2038895024), StringResources.Lookup(2038894953),
            StringResources.Lookup(2038937605), StringResources.Lookup(2038894995), StringResources.Lookup(2038895037), StringResources.Lookup(2038895015)
        };

        /// <summary>
        /// Default target formats per source slug, in menu order. A slug without an entry here gets
        /// no menu at all, even when the user has an own list for it, because BuildMenus checks
        /// this table first. The values also feed UsualFormats and AllConvertHereTypes.
        /// </summary>
        static readonly Dictionary<string, string[]> UsualTypes = new Dictionary<string, string[]>() {
            { StringResources.Lookup(2038910306), new[] {StringResources.Lookup(2038895520), StringResources.Lookup(2038910180), StringResources.Lookup(2038910306), StringResources.Lookup(2038910428), StringResources.Lookup(2038910457), StringResources.Lookup(2038898063), StringResources.Lookup(2038895499), StringResources.Lookup(2038937657), StringResources.Lookup(2038911579), StringResources.Lookup(2038899615), StringResources.Lookup(2038895540), StringResources.Lookup(2038895432), StringResources.Lookup(2038895518)} },
            { StringResources.Lookup(2038895520), new[] {StringResources.Lookup(2038910180), StringResources.Lookup(2038910306), StringResources.Lookup(2038922038), StringResources.Lookup(2038911073), StringResources.Lookup(2038895499), StringResources.Lookup(2038895530), StringResources.Lookup(2038911579), StringResources.Lookup(2038895540), StringResources.Lookup(2038895432), StringResources.Lookup(2038895518), StringResources.Lookup(2038897926), StringResources.Lookup(2038899615)} },
            { StringResources.Lookup(2038937640), new[] {StringResources.Lookup(2038895520), StringResources.Lookup(2038911073), StringResources.Lookup(2038911351), StringResources.Lookup(2038911219), StringResources.Lookup(2038911376), StringResources.Lookup(2038911479), StringResources.Lookup(2038911285), StringResources.Lookup(2038895499), StringResources.Lookup(2038895518), StringResources.Lookup(2038899615)} },
            { StringResources.Lookup(2038937693), new[] {StringResources.Lookup(2038895520), StringResources.Lookup(2038907233), StringResources.Lookup(2038911831), StringResources.Lookup(2038937681), StringResources.Lookup(2038907079), StringResources.Lookup(2038937668), StringResources.Lookup(2038911843), StringResources.Lookup(2038895499), StringResources.Lookup(2038937657), StringResources.Lookup(2038910180), StringResources.Lookup(2038911073), StringResources.Lookup(2038895518), StringResources.Lookup(2038899615)} },
            { StringResources.Lookup(2038923977), new[] {StringResources.Lookup(2038895540), StringResources.Lookup(2038895432), StringResources.Lookup(2038895520), StringResources.Lookup(2038897946), StringResources.Lookup(2038897892), StringResources.Lookup(2038895518), StringResources.Lookup(2038897860), StringResources.Lookup(2038897926), StringResources.Lookup(2038897902), StringResources.Lookup(2038897960), StringResources.Lookup(2038897980), StringResources.Lookup(2038897970)} }
        };

        /// <summary>The name of the menu.</summary>
        public static string MenuText { get { return Localizer.Translate("explorerContextMenu"); } }

        /// <summary>The text of the "Convert here" entry.</summary>
        public static string ConvertHereText { get { return Localizer.Translate("explorerConvertHere"); } }

        /// <summary>The text of the entry that changes the settings before converting.</summary>
        public static string ConvertHereWithSettingsText { get { return Localizer.Translate("explorerConvertHereSettings"); } }

        /// <summary>The text of the entry that converts with options.</summary>
        public static string ConvertWithOptionsText { get { return Localizer.Translate("explorerConvertWithOptions"); } }

        /// <summary>One menu per source type, as laid out under the given settings. Types turned off in
        /// the settings are left out.</summary>
        public static List<ExplorerMenuItem> BuildMenus(ExplorerMenuSettings settings = null)
        {
            List<ExplorerMenuItem> items = new List<ExplorerMenuItem>();
            // Extensions of the same source type fall into one group and share one cascading menu;
            // the group key is that type, as DocConversionAction gives it for the extension.
            var groups = Extensions.GroupBy(extension => DocConversionAction.GetDocConversionFromFilename(extension));
            foreach (var group in groups)
            {
                // A group whose slug equals DocConversionAction.ALL_KEY is skipped.
                if (group.Key == DocConversionAction.ALL_KEY)
                {
                    continue;
                }
                string key = Slug(group.Key);
                // OffTypes is matched ignoring case, while the UsualTypes lookup uses the
                // dictionary's default case-sensitive comparison. Slug always lowercases, so both
                // see the same lowercase key. A null settings means no type is off.
                if (!UsualTypes.ContainsKey(key) || (settings != null && settings.OffTypes.Contains(key, StringComparer.OrdinalIgnoreCase)))
                {
                    continue;
                }
                // Formats DocConversionAction says this source can reach; anything outside this
                // set is dropped from the menu, whatever the lists say.
                HashSet<string> possible = new HashSet<string>(DocConversionAction.GetPossibleConversionTypesFor(group.Key));
                // The user's own list for this slug, or null when there are no settings or no
                // entry. An own list, even an empty one, replaces the usual formats rather than
                // adding to them.
                List<string> own = settings == null ? null : settings.Formats.TryGetValue(key, out var chosen) ? chosen : null;
                IEnumerable<string> formats = own == null ? UsualTypes[key] : own;
                // Filtering keeps the list's order. Example: a usual list of 13 formats of which
                // 10 are possible gives 10 entries, and an own list with 20 possible formats is
                // cut to its first 14.
                string[] hereTypes = formats.Where(possible.Contains).Take(MaxConvertHereTypes).ToArray();
                // With no usable format the menu is dropped, unless the user chose an own list. In
                // that case the menu still appears with only the settings and options entries.
                if (hereTypes.Length == 0 && own == null)
                {
                    continue;
                }

                // FromCommandPrefix becomes the registry key that holds this menu's entries, and
                // Unregister deletes keys with that same prefix.
                items.Add(new ExplorerMenuItem()
                {
                    FromType = group.Key,
                    FromCommandPrefix = "Convert to " + Slug(group.Key),
                    ConvertHereCommand = "Convert here " + Slug(group.Key),
                    Types = group.ToList(),
                    HereTypes = hereTypes
                });
            }
            return items;
        }

        /// <summary>The command line of a menu entry: the exe, the mode and the target type.</summary>
        public static string BuildCommand(string exePath, string toType, bool convertHere)
        {
            // The mode argument depends on whether the entry converts in place or opens the
            // options. The exe path is quoted so a path with spaces stays one argument. The
            // options entry passes an empty toType.
            string mode = convertHere ? StringResources.Lookup(2038938384) : StringResources.Lookup(2038938431);
            return "\"" + exePath + "\" " + mode + StringResources.Lookup(2038937872) + toType + "\"";
        }

        /// <summary>The command line of the entry that changes the settings before converting.</summary>
        public static string BuildConvertHereWithSettingsCommand(string exePath)
        {
            // Only the opening quote of the exe path is added here; everything after the path
            // comes from the resource string.
            return "\"" + exePath + StringResources.Lookup(2038937914);
        }

        /// <summary>Writes or removes the user's menu entries. A stamp (the exe path, the version, the
        /// language, the per-type setting and the settings) marks what has been registered, so starts
        /// with nothing changed don't write anything.</summary>
        public static void RegisterIfChanged(string exePath, string version, ExplorerMenuSettings settings, bool presetItem)
        {
            // The stamp holds everything that changes what Register writes. A new exe location,
            // version, interface language (the menu texts are translated), per-type setting or any
            // settings property therefore forces a rewrite. It is built before the try, so a null
            // settings throws to the caller.
            string stamp = exePath + "|" + version + StringResources.Lookup(2038937939) + Localizer.GetCurrentLanguage().Code + (presetItem ? "|perType" : string.Empty) + "|" + settings.Stamp;
            // Serializes concurrent calls in this process so two writers cannot interleave
            // Unregister and Register; the return inside still releases the lock.
            lock (writeSyncRoot)
            {
                try
                {
                    using (Microsoft.Win32.RegistryKey written = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StampKey))
                    {
                        // Compared ignoring case. A missing key or value gives null, which never
                        // equals the stamp, so the first run always writes.
                        if (stamp.Equals(written?.GetValue(StampValue) as string, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                    }

                    // Register calls Unregister itself first, so both branches start from a
                    // cleared state.
                    if (settings.Enabled)
                    {
                        Register(exePath, settings, presetItem);
                    }
                    else
                    {
                        Unregister();
                    }
                    // The stamp is stored only after the write succeeded. If Register or
                    // Unregister throws, the catch skips this step, the old stamp stays and the
                    // next call tries again.
                    using (Microsoft.Win32.RegistryKey written = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StampKey))
                    {
                        written.SetValue(StampValue, stamp);
                    }
                    logger.Info((settings.Enabled ? "Registered" : "Unregistered") + " the explorer menu with " + Localizer.GetCurrentLanguage().Code + " on " + exePath);
                }
                catch (Exception exc)
                {
                    // Failures are logged and swallowed, so a registry error never reaches the
                    // caller.
                    logger.Error("Setting the explorer menu failed", exc);
                }
            }
        }

        /// <summary>Writes all of one user's menu entries to the registry.</summary>
        public static void Register(string exePath, ExplorerMenuSettings settings, bool presetItem)
        {
            // Clearing first removes menus of types now turned off and formats no longer listed,
            // which the loop below would not overwrite.
            Unregister();
            using (Microsoft.Win32.RegistryKey classes = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\SystemFileAssociations"))
            {
                foreach (var fileMenu in BuildMenus(settings))
                {
                    // CreateSubKey also opens an existing key, so writing the same menu again
                    // overwrites its values.
                    using (Microsoft.Win32.RegistryKey shell = classes.CreateSubKey(fileMenu.FromCommandPrefix + @"\shell"))
                    {
                        for (int i = 0; i < fileMenu.HereTypes.Length; i++)
                        {
                            string toType = fileMenu.HereTypes[i];
                            // Entry keys are named with a two-digit position and the format, such
                            // as 01-pdf and 02-png, so their name order follows the list order.
                            // The label shows the format in upper case.
                            WriteItem(shell, (i + 1).ToString("00") + "-" + toType, Localizer.FormatText("explorerConvertToX", new object[] { toType.ToUpperInvariant() }), BuildCommand(exePath, toType, true), false);
                        }
                        if (presetItem)
                        {
                            // The 00- prefix puts this entry before the numbered formats. It gets
                            // the separator flag only when the menu also lists formats.
                            WriteItem(shell, "00-convert", ConvertHereWithSettingsText, BuildConvertHereWithSettingsCommand(exePath), fileMenu.HereTypes.Length != 0);
                        }
                        // The options entry is always written, numbered after the last format so
                        // it follows them. It is flagged only when there is no preset entry and
                        // formats are listed, so at most one of these two entries carries the flag.
                        WriteItem(shell, (fileMenu.HereTypes.Length + 1).ToString("00") + "-options", ConvertWithOptionsText, BuildCommand(exePath, string.Empty, false), !presetItem && fileMenu.HereTypes.Length != 0);
                    }
                    foreach (string extension in fileMenu.Types)
                    {
                        // Each extension of the group gets its own key, and all of them point at
                        // the same FromCommandPrefix key, so they show one shared menu.
                        using (Microsoft.Win32.RegistryKey formatMenu = classes.CreateSubKey(StringResources.Lookup(2038939322) + extension + StringResources.Lookup(2038939356)))
                        {
                            WriteItem(formatMenu, MenuText, fileMenu.FromCommandPrefix);
                            formatMenu.SetValue(StringResources.Lookup(2038939389), "\"" + exePath + StringResources.Lookup(2038939376));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one extension's top-level menu: the label as MUIVerb and, under a value name from
        /// the resources, the name of the key that holds the entries.
        /// </summary>
        static void WriteItem(Microsoft.Win32.RegistryKey parent, string text, string subCommands)
        {
            parent.SetValue("MUIVerb", text);
            parent.SetValue(StringResources.Lookup(2038939416), subCommands);
        }

        /// <summary>
        /// Writes one entry key. MUIVerb holds the label, and the default value (empty name) of the
        /// command subkey holds the command line. CommandFlags is only ever added here, never
        /// removed, so Register relies on Unregister having cleared the tree first.
        /// </summary>
        static void WriteItem(Microsoft.Win32.RegistryKey parent, string name, string text, string command, bool separator)
        {
            using (Microsoft.Win32.RegistryKey item = parent.CreateSubKey(name))
            {
                item.SetValue("MUIVerb", text);
                if (separator)
                {
                    item.SetValue("CommandFlags", 32, Microsoft.Win32.RegistryValueKind.DWord);
                }
                using (Microsoft.Win32.RegistryKey sub = item.CreateSubKey("command"))
                {
                    sub.SetValue(string.Empty, command);
                }
            }
        }

        /// <summary>The usual formats to convert into for a source type slug.</summary>
        public static string[] UsualFormats(string slug)
        {
            // An unknown slug gives an empty array, never null. A known one gives the array held
            // in UsualTypes itself, not a copy.
            return UsualTypes.TryGetValue(slug, out string[] formats) ? formats : new string[0];
        }

        /// <summary>Removes all menu entries of this user, and the stamp of what was registered, so
        /// the next RegisterIfChanged writes them again.</summary>
        public static void Unregister()
        {
            using (Microsoft.Win32.RegistryKey written = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StampKey, writable: true))
            {
                written?.DeleteValue(StampValue, false);
            }
            using (Microsoft.Win32.RegistryKey associations = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes\SystemFileAssociations", writable: true))
            {
                // A user without this key has no entries to remove.
                if (associations == null)
                {
                    return;
                }
                foreach (string extension in Extensions)
                {
                    // DeleteSubKeyTree with false passes quietly over a missing key, so keys that
                    // were never written cause no error.
                    associations.DeleteSubKeyTree(StringResources.Lookup(2038939322) + extension + StringResources.Lookup(2038939356), false);
                }
                // Every type DocConversionAction knows is cleared under all three prefixes, not
                // only those BuildMenus returns now. Menus of types turned off or dropped from the
                // tables therefore also disappear.
                foreach (string type in DocConversionAction.GetAllTypes())
                {
                    foreach (string prefix in new[]{"Convert to ", "Convert here ", "Convert and "})
                    {
                        associations.DeleteSubKeyTree(prefix + Slug(type), false);
                    }
                }
                associations.DeleteSubKeyTree(StringResources.Lookup(2038939459), false);
            }
        }

        /// <summary>The first format a source type's files can become.</summary>
        public static string FirstConvertHereType(string fromType)
        {
            // Null when the type has no menu, since FirstOrDefault on strings yields null.
            return ConvertHereTypesFor(fromType).FirstOrDefault();
        }

        /// <summary>The formats listed in a source type's menu, built like the menu itself.</summary>
        public static string[] ConvertHereTypesFor(string fromType)
        {
            // Rebuilds every menu with no settings, so the result comes from UsualTypes and
            // ignores the user's own lists and turned-off types. FromType holds the source type and
            // == compares exactly, so the argument must be that type.
            var item = BuildMenus().FirstOrDefault(candidate => candidate.FromType == fromType);
            // A type without a menu gives an empty array, never null.
            return item?.HereTypes ?? new string[0];
        }

        /// <summary>The union of all source types' usual formats.</summary>
        public static IEnumerable<string> AllConvertHereTypes { get {
            // Distinct ignoring case keeps the first spelling it meets, and the query runs anew on
            // each enumeration.
            return UsualTypes.Values.SelectMany(menus => menus).Distinct(StringComparer.OrdinalIgnoreCase);
        } }

        /// <summary>A type's registry slug, as the registry uses it.</summary>
        public static string Slug(string fromType)
        {
            // Splitting on spaces with empty parts dropped means a multi-word type uses its second
            // word; a null type throws. Example: "Adobe PDF" gives "pdf", ".docx" gives "docx"
            // because the dot is not a letter or digit, and "JPEG image file" gives "image".
            string[] parts = fromType.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries);
            return new string((parts.Length > 1 ? parts[1] : fromType).Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        }

        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ExplorerContextMenu));
        /// <summary>
        /// Static lock that only RegisterIfChanged takes.
        /// </summary>
        static readonly object writeSyncRoot = new object();

        /// <summary>One source type's menu.</summary>
        public sealed class ExplorerMenuItem
        {
            /// <summary>
            /// The slug the extensions were grouped by, not an extension; ConvertHereTypesFor
            /// matches on it.
            /// </summary>
            public string FromType { get; set; }

            /// <summary>
            /// Key name under SystemFileAssociations whose shell subkey holds the entries, such as
            /// "Convert to pdf".
            /// </summary>
            public string FromCommandPrefix { get; set; }

            /// <summary>
            /// Built from the same slug with the "Convert here " prefix, which Unregister also
            /// deletes.
            /// </summary>
            public string ConvertHereCommand { get; set; }

            /// <summary>
            /// All extensions that share the slug; Register gives each one a top-level menu.
            /// </summary>
            public List<string> Types { get; set; }

            /// <summary>
            /// At most MaxConvertHereTypes target formats, in menu order. It may be empty when the
            /// user's own list has no usable format.
            /// </summary>
            public string[] HereTypes { get; set; }
        }
    }
}
