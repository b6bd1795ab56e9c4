using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Jotunn;

namespace ObleDor
{
    /// <summary>
    /// The mod's own language: either a fixed pick, or Valheim's own when the setting is on Auto.
    /// </summary>
    public static class Loc
    {
        /// <summary>The folder the translations ship in, next to the plugin DLL.</summary>
        public const string FolderName = "Translations";

        /// <summary>
        /// Null while the language is English, after a missing or unreadable file, and after
        /// Invalidate; T treats null as no translation at all.
        /// </summary>
        private static Dictionary<string, string> _entries;
        /// <summary>
        /// Set before the file is read, so a failed read is not retried on every call; only
        /// Invalidate clears it.
        /// </summary>
        private static bool _hasLoaded;
        /// <summary>
        /// The Valheim language seen when the table was last resolved, or null when the setting is
        /// a fixed pick; Refresh compares against it.
        /// </summary>
        private static string _lastValheimLanguage;

        /// <summary>The language actually in use, after resolving Auto against Valheim's setting.</summary>
        public static ModLanguage Current
        {
            get
            {
                EnsureLoaded();
                return _loadedLanguage;
            }
        }

        /// <summary>
        /// The translated text for <paramref name="key"/>, or <paramref name="english"/> when there is
        /// no translation for it.
        ///
        /// Falling back per key, rather than failing the whole language, is what makes an incomplete
        /// translation safe to ship: new English text comes out in English until someone writes it in.
        /// </summary>
        public static string T(string key, string english)
        {
            EnsureLoaded();
            // An empty value counts as missing, so a translator's blank entry shows the English
            // instead of nothing.
            if (_entries != null && key != null && _entries.TryGetValue(key, out string value) && !string.IsNullOrEmpty(value))
                return value;
            return english;
        }

        /// <summary>
        /// A translated line with values substituted. A translated string may use the placeholders in
        /// another order and still read right.
        /// </summary>
        public static string F(string key, string english, params object[] args)
        {
            string format = T(key, english);
            try
            {
                // Invariant culture keeps numbers in a fixed form whatever the machine's regional
                // settings are.
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                // A botched placeholder in a contributor file must not take the tooltip down with it.
                Logger.LogWarning($"Localization: placeholders of '{key}' are wrong in {_loadedLanguage}, using English");
                // The English text can be malformed too, so a second failure returns it
                // unformatted rather than throwing.
                try { return string.Format(CultureInfo.InvariantCulture, english, args); }
                catch (FormatException) { return english; }
            }
        }

        /// <summary>Forgets what was loaded, so the next read goes to disk again.</summary>
        public static void Invalidate()
        {
            _hasLoaded = false;
            _entries = null;
        }

        /// <summary>
        /// Re-reads the table and re-renders everything the panel shows, but only when Valheim's own
        /// language changed while the mod's setting stays on Auto.
        ///
        /// Only the language name is compared before anything is touched, so calling this often is cheap.
        /// </summary>
        public static void Refresh()
        {
            // A fixed pick never follows Valheim, so there is nothing to compare.
            if (ClassiPlugin.Language == null || ClassiPlugin.Language.Value != ModLanguage.Auto)
                return;

            // Both sides may be null while Valheim's localization is not up yet; two nulls compare
            // equal and nothing is reloaded.
            if (SelectedValheimLanguage() != _lastValheimLanguage)
            {
                // Invalidate runs before the re-renders so they read the new table through
                // EnsureLoaded.
                Invalidate();
                PassiveEffects.RefreshLocalization();
                Temple.RefreshLocalization();
            }
        }

        /// <summary>A class's name. The English is the enum member, which is the stable identifier.</summary>
        public static string ClassName(PlayerClass cls) => T($"class.{cls}.name", cls.ToString());

        /// <summary>
        /// Turns a name into a stable token, diacritics included: "Tábwa" becomes "tabwa".
        /// </summary>
        public static string Slug(string english)
        {
            if (string.IsNullOrEmpty(english)) return string.Empty;

            // FormD splits an accented letter into its base letter plus a combining mark, which
            // the loop then drops: "á" becomes "a" plus a mark.
            string decomposed = english.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder(decomposed.Length);
            bool pendingSeparator = false;
            foreach (char c in decomposed)
            {
                // Only non-spacing marks are dropped; a precomposed letter without a decomposition
                // passes through as a letter.
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                if (char.IsLetterOrDigit(c))
                {
                    // A run of separators becomes one underscore, and leading or trailing ones
                    // produce none: " Fire  Bolt! " gives "fire_bolt".
                    if (pendingSeparator && builder.Length > 0) builder.Append('_');
                    pendingSeparator = false;
                    builder.Append(char.ToLowerInvariant(c));
                }
                else pendingSeparator = true;
            }
            return builder.ToString();
        }

        /// <summary>The file a language's strings live in, e.g. <c>Korean.json</c>.</summary>
        public static string FileNameFor(ModLanguage language) => language + ".json";

        /// <summary>
        /// The directory the translations are read from, next to the plugin DLL.
        /// </summary>
        public static string FolderPath()
        {
            // Location can be empty when the assembly was loaded from bytes; null is returned
            // then, and every caller gives up on files.
            string location = Assembly.GetExecutingAssembly().Location;
            string dir = string.IsNullOrEmpty(location) ? null : Path.GetDirectoryName(location);
            return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, FolderName);
        }

        /// <summary>
        /// Writes a template translators can start from: every key with its English, sorted by key.
        ///
        /// It walks the mod's own definition tables, so the template lists the strings that exist.
        /// Translating one is editing one value.
        ///
        /// The file is written as <c>_template.json</c>, which no language ever selects.
        /// </summary>
        public static bool DumpTemplate(out string path)
        {
            path = null;
            string folder = FolderPath();
            if (string.IsNullOrEmpty(folder))
                return false;

            // Sorted, so two dumps of the same build diff cleanly and a translator can work down the file.
            var entries = new SortedDictionary<string, string>(StringComparer.Ordinal);

            // The English file goes in first when there is one, so keys it holds beyond the tables
            // below are kept; the tables then overwrite with the current English.
            string baseFile = Path.Combine(folder, FileNameFor(ModLanguage.English));
            if (File.Exists(baseFile))
            {
                try
                {
                    // A key absent from the file is added, an existing key is replaced; later
                    // writes from the tables win.
                    foreach (KeyValuePair<string, string> entry in FlatJson.Parse(File.ReadAllText(baseFile, new UTF8Encoding(false))))
                        entries[entry.Key] = entry.Value;
                }
                catch (Exception ex)
                {
                    // An unreadable base only loses the extra keys; the template is still written
                    // from the tables.
                    Logger.LogWarning($"Localization: template base unreadable ({ex.Message})");
                }
            }

            // The four English-only holders: the visible class names, the branch and calling
            // definitions (name, role, description, and the whole talent tree underneath) and every
            // spell preview a calling offers.
            foreach (PlayerClass cls in (PlayerClass[])Enum.GetValues(typeof(PlayerClass)))
            {
                // None has no visible name and no branches, so it gets no keys.
                if (cls == PlayerClass.None) continue;
                entries[$"class.{cls}.name"] = cls.ToString();

                // A class without branch definitions still gets its name key.
                if (!BranchSystem.Defs.TryGetValue(cls, out BranchDef[] branches)) continue;
                for (int b = 0; b < branches.Length; b++)
                {
                    BranchDef branch = branches[b];
                    entries[$"branch.{cls}.{b}.name"] = branch.RawName;
                    entries[$"branch.{cls}.{b}.desc"] = branch.RawDescription;
                    CollectTree(entries, branch.Tree);

                    if (branch.Subs == null) continue;
                    for (int s = 0; s < branch.Subs.Length; s++)
                    {
                        SubSpecDef spec = branch.Subs[s];
                        // Branch and calling keys use array positions, so reordering branches or
                        // callings moves every translation onto the wrong entry.
                        string prefix = $"calling.{cls}.{b}.{s}";
                        entries[$"{prefix}.name"] = spec.RawName;
                        entries[$"{prefix}.role"] = spec.RawRole;
                        entries[$"{prefix}.desc"] = spec.RawDescription;
                        CollectTree(entries, spec.Tree);

                        foreach (SpellDef spell in Abilities.GetPreviewSpells(cls, b, s))
                        {
                            if (spell == null || string.IsNullOrEmpty(spell.RawName)) continue;
                            // Spell keys come from the slug of the English name, so two spells
                            // whose names slug the same share one key, and renaming a spell
                            // orphans its translation.
                            entries[$"spell.{Slug(spell.RawName)}.name"] = spell.RawName;
                        }
                    }
                }
            }

            path = Path.Combine(folder, "_template.json");
            try
            {
                var json = new StringBuilder();
                json.AppendLine("{");
                int i = 0;
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    json.Append("  ").Append(FlatJson.Quote(entry.Key)).Append(": ").Append(FlatJson.Quote(entry.Value));
                    // No comma after the last entry, which strict JSON readers would reject.
                    json.AppendLine(++i < entries.Count ? "," : string.Empty);
                }
                json.AppendLine("}");
                // UTF-8 without a byte order mark, matching how the files are read.
                File.WriteAllText(path, json.ToString(), new UTF8Encoding(false));
                Logger.LogInfo($"Localization: wrote {entries.Count} keys to {path}");
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Localization: could not write the template ({ex.Message})");
                return false;
            }
        }

        private static void CollectTree(IDictionary<string, string> entries, TalentNode[] tree)
        {
            if (tree == null) return;
            foreach (TalentNode node in tree)
            {
                // A node without an Id has no key to file it under, so it is left out.
                if (node == null || string.IsNullOrEmpty(node.Id)) continue;
                entries[$"talent.{node.Id}.name"] = node.RawName;
                entries[$"talent.{node.Id}.desc"] = node.RawDescription;
            }
        }

        private static void EnsureLoaded()
        {
            if (_hasLoaded)
                return;
            // EnsureLoaded runs from T, F and Current; the flag is set first so every path below,
            // including the early returns, counts as loaded.
            _hasLoaded = true;
            _loadedLanguage = Resolve();
            // Cleared before reading so a failed load leaves no strings from the previous language
            // behind.
            _entries = null;

            // English needs no file: every T call already carries its English.
            if (_loadedLanguage == ModLanguage.English)
                return;

            string folder = FolderPath();
            if (string.IsNullOrEmpty(folder))
                return;

            string file = Path.Combine(folder, FileNameFor(_loadedLanguage));
            if (!File.Exists(file))
            {
                // Never silently: otherwise a missing file reads like a broken mod instead of a mod
                // that never had a translation.
                Logger.LogWarning($"Localization: '{file}' is missing, falling back to English");
                return;
            }

            try
            {
                // Strings missing from the file keep falling back per key in T.
                _entries = FlatJson.Parse(File.ReadAllText(file, new UTF8Encoding(false)));
                Logger.LogInfo($"Localization: loaded {_entries.Count} {_loadedLanguage} strings");
            }
            catch (Exception ex)
            {
                _entries = null;
                Logger.LogWarning($"Localization: could not read '{file}' ({ex.Message}), falling back to English");
            }
        }

        private static ModLanguage Resolve()
        {
            // Without the setting bound yet, Auto is used as the pick.
            var pick = ClassiPlugin.Language != null ? ClassiPlugin.Language.Value : ModLanguage.Auto;
            if (pick != ModLanguage.Auto)
            {
                // Cleared so a later Refresh under Auto sees a change and reloads.
                _lastValheimLanguage = null;
                return pick;
            }

            _lastValheimLanguage = SelectedValheimLanguage();
            // An unlisted Valheim language comes out as English.
            if (_lastValheimLanguage != null && ValheimLanguages.TryGetValue(_lastValheimLanguage, out ModLanguage language))
                return language;

            return ModLanguage.English;
        }

        // Read defensively: Valheim's localization may not exist yet.
        private static string SelectedValheimLanguage()
        {
            // Any exception from GetSelectedLanguage reads as no language, which Resolve turns
            // into English.
            try { return Localization.instance != null ? Localization.instance.GetSelectedLanguage() : null; }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// The languages the build ships translations for.
        /// </summary>
        public static readonly ModLanguage[] Shipped = new[]
        {
            ModLanguage.English, ModLanguage.French, ModLanguage.Spanish, ModLanguage.German,
            ModLanguage.Russian, ModLanguage.Italian, ModLanguage.Chinese, ModLanguage.Korean,
            ModLanguage.Japanese
        };

        // The language names Valheim's Localization hands back.
        private static readonly Dictionary<string, ModLanguage> ValheimLanguages = new Dictionary<string, ModLanguage>(StringComparer.OrdinalIgnoreCase)
        {
            { "English", ModLanguage.English },
            { "French", ModLanguage.French },
            { "Spanish", ModLanguage.Spanish },
            { "German", ModLanguage.German },
            { "Russian", ModLanguage.Russian },
            { "Italian", ModLanguage.Italian },
            { "Chinese", ModLanguage.Chinese },
            { "Chinese_Trad", ModLanguage.Chinese },
            { "Korean", ModLanguage.Korean },
            { "Japanese", ModLanguage.Japanese }
        };

        /// <summary>
        /// English until the first load, so Current is sensible before anything is resolved.
        /// </summary>
        private static ModLanguage _loadedLanguage = ModLanguage.English;
    }

    // ---------------------------------------------------------------------
    //  A flat JSON object of string values: the whole format the files use.
    // ---------------------------------------------------------------------
    internal static class FlatJson
    {
        /// <summary>
        /// Reads a flat JSON object. Unreadable entries are skipped rather than failing the whole
        /// language: one bad line shows up as an untranslated string, never as no translation at all.
        /// </summary>
        public static Dictionary<string, string> Parse(string json)
        {
            var entries = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(json))
                return entries;

            int i = 0;
            SkipWhitespace(json, ref i);
            // A missing opening brace is tolerated; parsing starts at the first character then.
            if (i < json.Length && json[i] == '{') i++;

            while (i < json.Length)
            {
                SkipWhitespace(json, ref i);
                // Parsing stops at the first closing brace, so text after it is ignored.
                if (i >= json.Length || json[i] == '}')
                    break;
                if (json[i] == ',')
                {
                    i++;
                    continue;
                }
                // Stray characters outside strings, such as numbers or true, are stepped over one
                // at a time; their keys never get a string value and are skipped.
                if (json[i] != '"')
                {
                    i++;
                    continue;
                }

                string key = ReadString(json, ref i);
                SkipWhitespace(json, ref i);
                // A key not followed by a colon and a quoted value is dropped, and the scan
                // carries on from there.
                if (i < json.Length && json[i] == ':')
                {
                    i++;
                    SkipWhitespace(json, ref i);
                    if (i < json.Length && json[i] == '"')
                    {
                        string value = ReadString(json, ref i);
                        // "//" keys are translator notes, not entries.
                        if (!key.StartsWith("//", StringComparison.Ordinal))
                            entries[key] = value;
                    }
                }
            }

            return entries;
        }

        /// <summary>Quotes a value for writing, escaping what a specification requires.</summary>
        public static string Quote(string value)
        {
            // Throws on a null value; every value written must be non-null.
            var sb = new StringBuilder(value.Length + 2);
            sb.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        // i points at the opening quote on entry and just past the closing one on exit.
        private static string ReadString(string json, ref int i)
        {
            i++;
            var sb = new StringBuilder();
            while (i < json.Length)
            {
                char c = json[i];
                if (c == '"')
                {
                    i++;
                    break;
                }
                // A backslash as the last character is kept literally.
                if (c == '\\' && i + 1 < json.Length)
                {
                    i++;
                    switch (json[i])
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case '/': sb.Append('/'); break;
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case 'u':
                            if (i + 4 < json.Length && int.TryParse(
                                json.Substring(i + 1, 4),
                                NumberStyles.HexNumber,
                                CultureInfo.InvariantCulture,
                                out int code))
                            {
                                sb.Append((char)code);
                                i += 4;
                            }
                            break;
                        // An unknown escape keeps the escaped character, so \q reads as q.
                        default: sb.Append(json[i]); break;
                    }
                    i++;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            // An unterminated string ends at the end of the input with what was read.
            return sb.ToString();
        }

        private static void SkipWhitespace(string json, ref int i)
        {
            while (i < json.Length && char.IsWhiteSpace(json[i]))
                i++;
        }
    }
}
