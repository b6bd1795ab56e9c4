using System;
using System.Collections.Generic;
using System.IO;
using Jotunn;
using Jotunn.Entities;
using Jotunn.Managers;

namespace ObleDor
{
    /// <summary>
    /// Registers the mod's own strings with Valheim's localization system.
    ///
    /// Valheim resolves a key against every language it has loaded, so keys that only exist in the
    /// mod's tables survive the player switching language.
    ///
    /// English is the fallback Valheim uses when a key is missing from the active language, so every
    /// key must be registered here and not only inside Korean.json.
    /// </summary>
    public static class Localizations
    {
        public static void Register()
        {
            // Every language table gets the same three piece keys; English holds them all, so
            // Valheim always has a fallback.
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();

            // English first, then whichever translation exists. All of them are installed, not only
            // the player's own pick: the key falls back to English for the languages without one,
            // and Valheim reads every table the mod provided, then selects the right one itself.
            {
                var english = ModLanguage.English.ToString();
                // Jotunn takes the language name by reference.
                localization.AddTranslation(ref english, English);
            }

            foreach (ModLanguage language in Loc.Shipped)
            {
                if (language == ModLanguage.English)
                    continue;

                Dictionary<string, string> tokens = LoadTokens(language);
                // A language with no file, or a file without any of the piece keys, is not
                // registered, leaving Valheim to fall back to English.
                if (tokens.Count > 0)
                {
                    string name = language.ToString();
                    localization.AddTranslation(ref name, tokens);
                }
            }
        }

        // Valheim's piece tokens, mapped to the keys the language files use for them.
        private static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>
        {
            { "piece_cdv_tempio", "piece.temple.name" },
            { "piece_cdv_tempio_desc", "piece.temple.desc" },
            { "piece_cdv_tempio_use", "piece.temple.use" },
        };

        /// <summary>
        /// Reads the piece entries out of a language file.
        /// </summary>
        private static Dictionary<string, string> LoadTokens(ModLanguage language)
        {
            // A language's file is read here separately from Loc, so piece names are registered
            // whatever language the mod itself currently shows.
            var result = new Dictionary<string, string>();
            string folder = Loc.FolderPath();
            if (string.IsNullOrEmpty(folder))
                return result;

            string file = Path.Combine(folder, Loc.FileNameFor(language));
            if (!File.Exists(file))
                return result;

            try
            {
                Dictionary<string, string> entries = FlatJson.Parse(File.ReadAllText(file, new System.Text.UTF8Encoding(false)));
                foreach (KeyValuePair<string, string> token in Tokens)
                {
                    // Empty values are skipped just as in Loc.T, so a blank entry falls back to
                    // English rather than showing nothing.
                    if (entries.TryGetValue(token.Value, out string value) && !string.IsNullOrEmpty(value))
                        result[token.Key] = value;
                }
            }
            catch (Exception ex)
            {
                // A failure keeps whatever piece names were collected before the error.
                Logger.LogWarning($"Localization: could not read the {language} piece names ({ex.Message})");
            }
            return result;
        }

        // English goes straight into Valheim's table. Every other language is a file under
        // Translations/, so a player can write their own without touching the build.
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "piece_cdv_tempio", "Temple of Classes" },
            { "piece_cdv_tempio_desc", "A sacred altar where you choose your path and offer sacrifices to the gods." },
            { "piece_cdv_tempio_use", "Pray" },
        };
    }
}
