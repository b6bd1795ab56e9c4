/*
 * Checks what plug-in start-up leaves in the shared booted game. These are the settings written to
 * the config file with their defaults, the load line in the log, and 32 status effects named
 * SE_CDV_. Also checked are the Harmony patches on Character.Damage and Game.Logout, and an
 * unofficial-mod notice that is shown once and recorded in the config as acknowledged.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public class StartTests : PluginTest
    {
        readonly Boot _boot = Boot.Instance;

        [Fact]
        public void AwakeBindsSettingsRegistersEffectsAndPatches()
        {
            string cfg = File.ReadAllText(_boot.ConfigFile);
            Assert.Contains("Ability1 = Alpha1 + LeftShift", cfg);
            Assert.Contains("TalentPanel = T", cfg);
            Assert.Contains("LevelGate = Off", cfg);
            Assert.Contains("EquipmentRestrictions = Branch", cfg);
            Assert.Contains(_boot.Log, l => l.Contains("WaysOfTheGods loaded: build the Temple of Classes to get started!"));
            Assert.Equal(32, ObjectDB.instance.m_StatusEffects.Count(s => s.name.StartsWith("SE_CDV_")));
            var patched = typeof(Character).GetMethod(nameof(Character.Damage));
            // The prefix owner must be the plug-in's GUID, not merely some Harmony patch.
            Assert.Contains(ClassiPlugin.PluginGuid, Harmony.GetPatchInfo(patched).Prefixes.Select(p => p.owner));
            Assert.NotNull(Harmony.GetPatchInfo(typeof(Game).GetMethod(nameof(Game.Logout))));
        }

        [Fact]
        public void UnofficialNoticeShowsOnceAndIsSaved()
        {
            const string notice = "Ways of the Gods is an unofficial mod";
            Boot.Frames(3);
            // Single means exactly one such message across the three frames.
            Assert.Single(_boot.Messages, m => m.Contains(notice));
            Assert.Contains("UnofficialNoticeAcknowledged = true", File.ReadAllText(_boot.ConfigFile));
        }
    }
}
