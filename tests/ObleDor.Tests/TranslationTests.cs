/*
 * Checks the plug-in's own translation layer: per-language JSON files in a Translations folder,
 * the mod's language setting (a fixed language or Auto) and the flat JSON reader and writer. Each
 * scenario runs inside WithFile, which writes a temporary language file and afterwards restores
 * the file system and both language settings. Label values are read from the live status effect
 * and temple piece, so the tests show that a language switch rewrites already registered objects.
 * Warnings are found by counting log entries before the action and reading only the entries
 * written after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public class TranslationTests : PluginTest
    {
        readonly Boot _boot = Boot.Instance;
        static string Folder => Loc.FolderPath();

        static StatusEffect MagePassive => ObjectDB.instance.GetStatusEffect(PassiveEffects.MageName.GetStableHashCode());
        static Piece TemplePiece => ZNetScene.instance.GetPrefab(Temple.PieceName).GetComponent<Piece>();

        /// <summary>Writes Translations/&lt;name&gt;.json for the body, then removes it and puts the language setting back.</summary>
        static void WithFile(string name, string json, Action body)
        {
            // Both the mod's setting and the game's selected language are saved, because the tests
            // change either one.
            ModLanguage before = ClassiPlugin.Language.Value;
            string game = Localization.instance.GetSelectedLanguage();
            string file = Path.Combine(Folder, name + ".json");
            Directory.CreateDirectory(Folder);
            // A null body writes no file, which lets a test create a missing or unreadable entry
            // itself.
            if (json != null) File.WriteAllText(file, json);
            try { body(); }
            finally
            {
                File.Delete(file);
                // The folder is removed only when this test leaves it empty, so files placed there
                // by other means stay.
                if (!Directory.EnumerateFileSystemEntries(Folder).Any()) Directory.Delete(Folder);
                ClassiPlugin.Language.Value = before;
                Localization.instance.SetLanguage(game);
                // Waits past one second after restoring the language, the same wait the Auto test
                // needs before a game language change takes effect.
                Boot.Seconds(1.1f);
            }
        }

        /// <summary>
        /// Holds the log's lock while copying, so entries added during the copy can't break the
        /// enumeration; mark is the count taken before the action.
        /// </summary>
        List<string> LogSince(int mark) { lock (_boot.Log) return _boot.Log.Skip(mark).ToList(); }

        [Fact]
        public void FixedLanguageLoadsItsFileAndRefreshesLabels()
        {
            WithFile("German", "{ \"se.SE_CDV_Mago.name\": \"Weg des Magiers\", \"se.SE_CDV_Mago.tooltip\": \"\", \"piece.temple.name\": \"Tempel der Klassen\" }", () =>
            {
                ClassiPlugin.Language.Value = ModLanguage.German;
                Assert.Equal("Weg des Magiers", MagePassive.m_name);
                // The tooltip is empty in the file and still reads as English, so empty
                // translations fall back.
                Assert.StartsWith("Elemental damage", MagePassive.m_tooltip);
                Assert.Equal("Tempel der Klassen", TemplePiece.m_name);
                Assert.StartsWith("A sacred altar", TemplePiece.m_description);
            });
            // After WithFile restores the setting, the same objects read English again.
            Assert.Equal("Way of the Mage", MagePassive.m_name);
            Assert.Equal("Temple of Classes", TemplePiece.m_name);
        }

        [Theory]
        [InlineData(false, "is missing, falling back to English")]
        [InlineData(true, "could not read")]
        public void MissingOrUnreadableFileWarnsAndKeepsEnglish(bool unreadable, string warning)
        {
            WithFile("Korean", null, () =>
            {
                string file = Path.Combine(Folder, "Korean.json");
                // A symbolic link to a file that does not exist keeps an entry at the path that
                // can't be opened, which gives "could not read" rather than "is missing".
                if (unreadable) File.CreateSymbolicLink(file, Path.Combine(Folder, "moved-away.json"));
                int mark = _boot.Log.Count;
                ClassiPlugin.Language.Value = ModLanguage.Korean;
                Assert.Contains(LogSince(mark), l => l.StartsWith("[Warning] Localization:") && l.Contains(warning));
                Assert.Equal("Way of the Mage", MagePassive.m_name);
            });
        }

        [Fact]
        public void MalformedPlaceholderFallsBackToEnglishFormat()
        {
            WithFile("Spanish", "{ \"a\": \"{1} y {0}\", \"b\": \"Bola ({0 daño)\" }", () =>
            {
                ClassiPlugin.Language.Value = ModLanguage.Spanish;
                int mark = _boot.Log.Count;
                // The translation reorders its placeholders: with arguments 1 and 2, "{1} y {0}"
                // gives "2 y 1".
                Assert.Equal("2 y 1", Loc.F("a", "{0} and {1}", 1, 2));
                // "({0 daño)" has an unclosed brace, so the English format is used with 12 and a
                // warning is logged.
                Assert.Equal("Hurl a fireball (12 damage)", Loc.F("b", "Hurl a fireball ({0} damage)", 12));
                Assert.Contains(LogSince(mark), l => l.Contains("placeholders of 'b' are wrong in Spanish"));
                // A key with no translation and a broken English format returns the format
                // unchanged instead of throwing.
                Assert.Equal("Broken {0", Loc.F("c", "Broken {0", 3));
            });
        }

        [Fact]
        public void AutoFollowsTheGamesLanguage()
        {
            WithFile("French", "{ \"se.SE_CDV_Mago.name\": \"Voie du Mage\" }", () =>
            {
                ClassiPlugin.Language.Value = ModLanguage.Auto;
                Localization.instance.SetLanguage("French");
                // Auto notices the game's language change only after this wait.
                Boot.Seconds(1.1f);
                Assert.Equal(ModLanguage.French, Loc.Current);
                Assert.Equal("Voie du Mage", MagePassive.m_name);
            });
            Assert.Equal("Way of the Mage", MagePassive.m_name);
        }

        [Fact]
        public void RegisterAddsTemplePieceTokensPerLanguage()
        {
            WithFile("Japanese", "{ \"piece.temple.name\": \"職業の神殿\", \"piece.temple.desc\": \"\", \"piece.temple.use\": \"祈る\" }", () =>
            {
                Localizations.Register();
                Localization.instance.SetLanguage("Japanese");
                Assert.Equal("職業の神殿 / 祈る", Localization.instance.Localize("$piece_cdv_tempio / $piece_cdv_tempio_use"));
                // The empty description falls back to the English text in the Japanese tokens.
                Assert.StartsWith("A sacred altar", Localization.instance.Localize("$piece_cdv_tempio_desc"));
                Localization.instance.SetLanguage("English");
                Assert.Equal("Temple of Classes", Localization.instance.Localize("$piece_cdv_tempio"));
            });
        }

        [Fact]
        public void DumpTemplateWritesEveryKeySorted()
        {
            WithFile("English", "{ \"extra.key\": \"Extra\", \"class.Mage.name\": \"Stale\" }", () =>
            {
                // The English file here already holds a stale value and an unknown key, to show
                // what the dump keeps and what it replaces.
                Assert.True(Loc.DumpTemplate(out string path));
                try
                {
                    // Key lines are indented by two spaces and open with a quote; the key is the
                    // text from index 3 up to the next quote.
                    string[] keys = File.ReadAllLines(path).Where(l => l.StartsWith("  \"")).Select(l => l.Substring(3, l.IndexOf('"', 3) - 3)).ToArray();
                    // The keys must already be in ordinal order.
                    Assert.Equal(keys.OrderBy(k => k, StringComparer.Ordinal), keys);
                    var entries = FlatJson.Parse(File.ReadAllText(path));
                    BranchDef branch = BranchSystem.Defs[PlayerClass.Mage][0];
                    SubSpecDef calling = branch.Subs[0];
                    // The built-in value replaces the stale "Stale", while "extra.key" is kept
                    // from the file.
                    Assert.Equal("Mage", entries["class.Mage.name"]);
                    Assert.Equal("Extra", entries["extra.key"]);
                    Assert.Equal(branch.RawName, entries["branch.Mage.0.name"]);
                    Assert.Equal(calling.RawRole, entries["calling.Mage.0.0.role"]);
                    Assert.Equal(calling.Tree[0].RawName, entries["talent." + calling.Tree[0].Id + ".name"]);
                    SpellDef spell = Abilities.GetPreviewSpells(PlayerClass.Mage, 0, 0)[0];
                    Assert.Equal(spell.RawName, entries["spell." + Loc.Slug(spell.RawName) + ".name"]);
                    // The None class contributes no keys.
                    Assert.DoesNotContain(entries.Keys, k => k.StartsWith("class.None"));
                }
                finally { File.Delete(path); }
            });
        }

        [Theory]
        [InlineData("{ \"//\": \"note\", \"// b\": \"x\", \"a\": \"1\" }", "a=1")]
        [InlineData("{\"a\":\"1\",\"a\":\"2\",\"b\":\"\"} \"c\":\"3\"", "a=2;b=")]
        [InlineData("{ \"a\": \"l1\\nl2 \\\"q\\\" \\\\ \\u00e9 \\/ \\q\" }", "a=l1\nl2 \"q\" \\ é / q")]
        [InlineData("{ \"a\": 5, \"b\" \"c\", true, \"d\": \"e\", \"f\": \"unterminated", "d=e;f=unterminated")]
        public void FlatJsonReadsWhatItCanAndSkipsTheRest(string json, string expected)
        {
            var entries = FlatJson.Parse(json);
            Assert.Equal(expected, string.Join(";", entries.OrderBy(e => e.Key, StringComparer.Ordinal).Select(e => e.Key + "=" + e.Value)));
        }

        [Fact]
        public void QuotedValuesReadBackUnchanged()
        {
            // Quotes, a backslash, line breaks, a tab and a control character must survive Quote
            // followed by Parse.
            const string value = "say \"hi\"\\\n\r\t\u0001 ok";
            Assert.Equal(value, FlatJson.Parse("{" + FlatJson.Quote("k") + ": " + FlatJson.Quote(value) + "}")["k"]);
        }
    }
}
