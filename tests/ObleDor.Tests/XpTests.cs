/*
 * Tests class XP from kills, peer messages, level-ups, the level cap gates and trophy offerings,
 * using the shared player set up as a Mage. The pure rules in ExperienceRules are checked directly
 * with fixed numbers, and the rest run through real spawns and kills in the game world. Notices
 * are read from the Messages list by remembering its length before the action, and settings
 * changed for a gate are put back in finally blocks through Ungate. Several steps wait past one
 * second or ten seconds, because the boss tier is read again each second and notices are limited
 * to one per ten seconds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public class XpTests : PluginTest
    {
        static Player P => Boot.Instance.Player;
        static List<string> Shown => Boot.Instance.Messages;
        static int Xp => ClassSystem.GetXp(P);

        /// <summary>A Mage holding the given XP, Pyromancer path chosen, no gate, gate and biome notices due again.</summary>
        static void Mage(int xp)
        {
            ClassSystem.SetClass(P, PlayerClass.Mage);
            P.m_customData["cdv_xp"] = xp.ToString();
            P.m_customData["cdv_branch"] = "0";
            P.m_customData["cdv_subspec"] = "0";
            ClassiPlugin.LevelGate.Value = LevelGateMode.Off;
            // Waiting just over ten seconds lets the notices, which are limited to one per ten
            // seconds, show again in the next test.
            Boot.Seconds(10.1f);
        }

        static Character Spawn(string prefab, int stars = 1)
        {
            // The creature appears five units in front of the player, which is close enough for
            // the player to be paid.
            GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), P.transform.position + P.transform.forward * 5f, Quaternion.identity);
            Character c = go.GetComponent<Character>();
            c.SetLevel(stars);
            return c;
        }

        static void Kill(Character c)
        {
            HitData hit = new HitData();
            // The damage is far above any creature's health, and the player is set as the attacker
            // so the death is credited to them.
            hit.m_damage.m_blunt = 100000f;
            hit.m_point = c.transform.position;
            hit.SetAttacker(P);
            c.Damage(hit);
        }

        static List<string> Since(int from) => Shown.Skip(from).ToList();

        static void Gate(LevelGateMode mode, params string[] bossKeys)
        {
            ClassiPlugin.LevelGate.Value = mode;
            foreach (string k in bossKeys) ZoneSystem.instance.SetGlobalKey(k);
            Boot.Seconds(1.1f); // the boss tier is read again once a second
        }

        static void Ungate(params string[] bossKeys)
        {
            ClassiPlugin.LevelGate.Value = LevelGateMode.Off;
            // The default cap list is restored too, because LevelGateRules changes it.
            ClassiPlugin.BossLevelCaps.Value = "10,20,30,40,50,60,70,70";
            foreach (string k in bossKeys) ZoneSystem.instance.RemoveGlobalKey(k);
            Boot.Seconds(1.1f);
        }

        // Job 1: a kill pays the local player once (its own broadcast is ignored); a peer's CDV_KillXp pays too.
        [Fact]
        public void KillNearbyAndPeerKillMessageGiveXp()
        {
            Mage(ClassSystem.XpThreshold(10));
            int start = Xp, shown = Shown.Count;

            Kill(Spawn("Greydwarf"));
            // The player holds exactly the level 10 threshold, so the Greydwarf pays 5 and no
            // more.
            Assert.Equal(start + 5, Xp); // ceil(40 / 8), same tier, not doubled by the echo of the broadcast
            Assert.Contains("[TopLeft] +5 class XP", Since(shown));

            ZPackage near = new ZPackage();
            near.Write(P.transform.position + Vector3.forward * 10f);
            near.Write(40);
            near.Write(1);
            // A peer's message carries a position, a base XP of 40 and a tier of 1; at ten units
            // it pays the full 40, so 5 + 40 = 45 in total.
            ZRoutedRpc.instance.Receive(4242L, "CDV_KillXp", near);
            Assert.Equal(start + 45, Xp);

            ZPackage far = new ZPackage();
            far.Write(P.transform.position + Vector3.forward * 100f);
            far.Write(40);
            far.Write(1);
            // The same message from a hundred units away pays nothing.
            ZRoutedRpc.instance.Receive(4242L, "CDV_KillXp", far);
            Assert.Equal(start + 45, Xp);
        }

        [Theory]
        [InlineData("minion", 0)]
        [InlineData("tamed", 0)]
        [InlineData("dummy", 0)]
        [InlineData("second death", 5)]
        public void MinionsTamedDummiesAndRepeatedDeathsPayNothing(string kind, int gain)
        {
            Mage(ClassSystem.XpThreshold(10));
            int start = Xp;
            Character c = Spawn("Greydwarf");
            if (kind == "minion") c.m_nview.GetZDO().Set("cdv_minion", 1);
            if (kind == "tamed") c.SetTamed(true);
            if (kind == "dummy") c.m_nview.GetZDO().Set(TrainingHall.DummyMarker, 1);
            Kill(c);
            if (kind == "second death")
                typeof(Character).GetMethod("OnDeath", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
            Assert.Equal(start + gain, Xp);
        }

        // Past the creature's tier the kill pays nothing, with one notice per 10 seconds.
        [Fact]
        public void CreaturesBelowThePlayersTierPayNothing()
        {
            Mage(ClassSystem.XpThreshold(10));
            int start = Xp, shown = Shown.Count;
            // Two Necks are killed, but only one notice appears, because notices are limited to
            // one per ten seconds.
            Kill(Spawn("Neck"));
            Kill(Spawn("Neck"));
            Assert.Equal(start, Xp);
            Assert.Equal(new[] { "[TopLeft] Meadows enemies no longer grant class XP at level 10." }, Since(shown));
        }

        [Theory]
        [InlineData(10, 100, 1, 2f, 200)] // same tier, multiplier
        [InlineData(5, 100, 2, 1f, 6)]    // two tiers above: x0.25 x0.25
        [InlineData(20, 100, 1, 1f, 0)]   // tier 1 closes at level 20
        [InlineData(1, 1, 3, 1f, 1)]      // never below 1
        [InlineData(25, 100, -1, 1f, 100)] // unknown creature: the player's own tier
        [InlineData(10, 100, 1, 0f, 0)]
        public void KillXpRules(int playerLevel, int baseXp, int tier, float multiplier, int expected)
        {
            Assert.Equal(expected, ExperienceRules.CalculateKillXp(playerLevel, baseXp, tier, multiplier));
        }

        [Theory]
        [InlineData(800f, 2, false, 100)]
        [InlineData(800f, 2, true, 300)]
        [InlineData(800f, 5, false, 102)] // stars count up to 3
        [InlineData(5f, 1, false, 2)]
        public void BaseKillXpRules(float maxHealth, int level, bool boss, int expected)
        {
            Assert.Equal(expected, ExperienceRules.CalculateBaseKillXp(maxHealth, level, boss));
        }

        [Theory]
        [InlineData("BonemawSerpent(Clone)", 6)]
        [InlineData("Greydwarf_Shaman(Clone)", 1)]
        [InlineData("Skugg", -1)]
        public void NativeTierFromPrefabName(string name, int tier)
        {
            GameObject go = new GameObject(name);
            // A bare Humanoid on a named object is enough, since the tier is read from the name;
            // DestroyImmediate removes it within the test.
            Character c = go.AddComponent<Humanoid>();
            try { Assert.Equal(tier, ExperienceRules.NativeBiomeTier(c)); }
            finally { Object.DestroyImmediate(go); }
        }

        // Job 2: crossing a level by a kill shows the gain, the level, the new ability and the talent point.
        [Fact]
        public void KillRaisesTheLevelWithItsMessages()
        {
            // Starting 100 short of level 10, the Eikthyr kill's 189 XP crosses the threshold.
            Mage(ClassSystem.XpThreshold(10) - 100);
            int shown = Shown.Count;
            try
            {
                Kill(Spawn("Eikthyr"));
                Assert.Equal(10, ClassSystem.GetLevel(P));
                Assert.Equal(new[]
                {
                    "[TopLeft] +189 class XP", "[Center] Class level 10!", "[Center] New ability unlocked: Ring of Fire!",
                    "[Center] Talent point available! Pray at the temple to choose.",
                }, Since(shown));
            }
            finally { Ungate("defeated_eikthyr"); }
        }

        [Fact]
        public void XpStopsAtLevel70()
        {
            Mage(ClassSystem.XpThreshold(70) - 10);
            int shown = Shown.Count;
            // Only 10 of the first 1000 XP are paid, and the second call pays nothing and shows no
            // "+0" notice.
            ClassSystem.AddXp(P, 1000);
            ClassSystem.AddXp(P, 1000);
            Assert.Equal(ClassSystem.XpThreshold(70), Xp);
            Assert.Equal(70, ClassSystem.GetLevel(P));
            List<string> got = Since(shown);
            Assert.Equal("[TopLeft] +10 class XP", got[0]);
            Assert.Contains("[Center] Your Ascension is now available at the Temple!", got);
            Assert.DoesNotContain(got, m => m.Contains("+0"));
        }

        // Job 3: with the boss gate, XP stops below level 11 until Eikthyr falls.
        [Fact]
        public void BossGateHoldsXpUntilTheBossFalls()
        {
            Mage(ClassSystem.XpThreshold(10) - 1);
            Gate(LevelGateMode.Bosses);
            try
            {
                int shown = Shown.Count;
                Kill(Spawn("Eikthyr"));
                // With the cap at 10, XP stops one short of the level 11 threshold, even for a
                // boss kill.
                Assert.Equal(ClassSystem.XpThreshold(11) - 1, Xp);
                Kill(Spawn("Greydwarf"));
                Assert.Equal(ClassSystem.XpThreshold(11) - 1, Xp);
                Assert.Contains("[TopLeft] Defeat Eikthyr to raise the class level cap", Since(shown));

                Boot.Seconds(1.1f); // Eikthyr's death set its world key; the boss tier is read again
                Kill(Spawn("Greydwarf"));
                // Once the key is read, the Greydwarf's 5 XP are paid on top: threshold(11) - 1 +
                // 5 = threshold(11) + 4.
                Assert.Equal(ClassSystem.XpThreshold(11) + 4, Xp);
            }
            finally { Ungate("defeated_eikthyr"); }
        }

        [Theory]
        [InlineData(LevelGateMode.Off, "", "10,20,30,40,50,60,70,70", 0, 70, "")]
        [InlineData(LevelGateMode.Bosses, "", "10,20,30,40,50,60,70,70", 0, 10, "Defeat Eikthyr to raise the class level cap")]
        [InlineData(LevelGateMode.Bosses, "defeated_dragon", "10,20,30,40,50,60,70,70", 0, 50, "Defeat Yagluth to raise the class level cap")]
        [InlineData(LevelGateMode.Bosses, "defeated_eikthyr", "30,20,40,40,50,60,70,70", 0, 30, "Defeat The Elder to raise the class level cap")]
        [InlineData(LevelGateMode.Bosses, "", "5,x,30,40,50,60,70,70", 0, 10, "Defeat Eikthyr to raise the class level cap")]
        [InlineData(LevelGateMode.WorldAge, "", "10,20,30,40,50,60,70,70", 12, 3, "Class progression resumes on world day 15")]
        public void LevelGateRules(LevelGateMode mode, string bossKey, string caps, int day, int cap, string notice)
        {
            Mage(ClassSystem.XpThreshold(cap));
            ClassiPlugin.BossLevelCaps.Value = caps;
            string[] keys = bossKey.Length > 0 ? new[] { bossKey } : new string[0];
            Gate(mode, keys);
            EnvMan env = EnvMan.instance;
            int offset = env.m_dayOffset;
            // Shifts the day offset so that the current day equals the given day; the old offset
            // is restored in finally.
            env.m_dayOffset += day - env.GetCurrentDay();
            try
            {
                Assert.Equal(cap, ExperienceRules.LevelCap(P));
                Assert.Equal(notice, ExperienceRules.GateDescription(P));
            }
            finally { env.m_dayOffset = offset; Ungate(keys); }
        }

        // Job 4: the temple's offering button takes one boss trophy for 500 XP; a closed gate keeps it.
        [Theory]
        [InlineData(false, true, 500, 0, "[Center] The gods accept")]
        [InlineData(false, false, 0, 0, "[Center] You have no boss trophies to offer")]
        [InlineData(true, true, 0, 1, "[TopLeft] Defeat Eikthyr to raise the class level cap")]
        public void OfferingABossTrophy(bool gated, bool bossTrophy, int gain, int trophiesLeft, string notice)
        {
            Mage(ClassSystem.XpThreshold(10));
            if (gated) Gate(LevelGateMode.Bosses);
            Inventory inv = P.GetInventory();
            string eikthyr = ObjectDB.instance.GetItemPrefab("TrophyEikthyr").GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
            string greydwarf = ObjectDB.instance.GetItemPrefab("TrophyGreydwarf").GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
            inv.AddItem(ObjectDB.instance.GetItemPrefab("TrophyGreydwarf"), 1);
            if (bossTrophy) inv.AddItem(ObjectDB.instance.GetItemPrefab("TrophyEikthyr"), 1);
            int start = Xp, shown = Shown.Count;
            try
            {
                ClassGUI.Open();
                // Single requires exactly one active button with this label on the front canvas.
                Button offer = GUIManager.CustomGUIFront.GetComponentsInChildren<Button>(false)
                    .Single(b => b.GetComponentInChildren<Text>()?.text == "Offer 1 boss trophy (+500 XP)");
                offer.onClick.Invoke();
                Assert.Equal(start + gain, Xp);
                Assert.Equal(trophiesLeft, inv.CountItems(eikthyr));
                // The Greydwarf trophy is never taken, so only boss trophies count as offerings.
                Assert.Equal(1, inv.CountItems(greydwarf));
                Assert.Contains(Since(shown), m => m.StartsWith(notice));
            }
            finally
            {
                ClassGUI.Close();
                // Up to ten of each trophy are removed, so none are left for the next test.
                inv.RemoveItem(eikthyr, 10);
                inv.RemoveItem(greydwarf, 10);
                if (gated) Ungate();
            }
        }
    }
}
