/*
 * Drives the talent panel through key presses and button clicks, then checks the player's custom
 * data, coins, messages and panel text. Fresh rebuilds a character of a class by writing the
 * level's XP threshold, branch, sub-spec and rank string straight into custom data and emptying
 * the coins. Ranks live under TreeV2.Key as id:rank pairs joined by semicolons, and the branch and
 * calling live under the BranchSystem keys. The tests cover opening the panel, choosing a branch
 * and calling, learning and refused nodes, paid reset and path change, migration of old data, and
 * the capstone rule.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ObleDor.Tests
{
    /// <summary>The talent panel (T): branch, calling, learning, reset, path change, and talents taking effect.</summary>
    [Collection("Plug-in")]
    public class TalentTests : PluginTest
    {
        readonly Boot _boot = Boot.Instance;
        /// <summary>
        /// Read on each use, so it always follows the player Boot currently holds.
        /// </summary>
        Player P => _boot.Player;

        /// <summary>The player as a fresh character of the class: level, path and ranks as given, no coins, no panel open.</summary>
        void Fresh(PlayerClass cls, int level = 1, int branch = -1, int sub = -1, string ranks = null)
        {
            // Panels are closed before the data is rewritten, and tests open the talent panel only
            // afterwards.
            if (TalentGUI.IsOpen) TalentGUI.Close();
            if (ClassGUI.IsOpen) ClassGUI.Close();
            ClassSystem.SetClass(P, cls);
            // Removes the rank and path keys plus the old cdv_spec and cdv_talents keys, so only
            // what the caller passes is present; a -1 or null leaves that key absent.
            foreach (string key in new[] { TreeV2.Key, BranchSystem.KeyBranch, BranchSystem.KeySubSpec, "cdv_spec", "cdv_talents" })
                P.m_customData.Remove(key);
            if (branch >= 0) P.m_customData[BranchSystem.KeyBranch] = branch.ToString();
            if (sub >= 0) P.m_customData[BranchSystem.KeySubSpec] = sub.ToString();
            if (ranks != null) P.m_customData[TreeV2.Key] = ranks;
            // The level is set by storing exactly XpThreshold(level) as text.
            P.m_customData["cdv_xp"] = ClassSystem.XpThreshold(level).ToString();
            Coins = 0;
        }

        int Coins
        {
            get => P.GetInventory().CountItems("$item_coins");
            set
            {
                // Removes the current count before adding, so the property sets the amount rather
                // than adding to it; zero leaves no coins.
                P.GetInventory().RemoveItem("$item_coins", Coins);
                if (value > 0) P.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Coins"), value);
            }
        }

        /// <summary>
        /// Gives null for a missing key, so the asserts can tell a removed value apart.
        /// </summary>
        string Data(string key) => P.m_customData.TryGetValue(key, out string v) ? v : null;


        void OpenPanel()
        {
            Boot.Press(KeyCode.T);
            Assert.True(TalentGUI.IsOpen);
        }

        [Fact]
        public void TalentKeyOpensThePanelWhichBlocksInputAndClosesWithEscapeOrClose()
        {
            Fresh(PlayerClass.None);
            // With no class, T must not open the panel.
            Boot.Press(KeyCode.T);
            Assert.False(TalentGUI.IsOpen);

            Fresh(PlayerClass.Mage);
            OpenPanel();
            Assert.True(GUIManager.InputBlocked);
            Assert.Contains("Talent Constellation - Way of the Mage", PanelText);
            // A second T press leaves the panel open; only Escape or Close shut it, and either one
            // must release the input block.
            Boot.Press(KeyCode.T);
            Assert.True(TalentGUI.IsOpen);
            Boot.Press(KeyCode.Escape);
            Assert.False(TalentGUI.IsOpen);
            Assert.False(GUIManager.InputBlocked);

            OpenPanel();
            Click("Close");
            Assert.False(TalentGUI.IsOpen);
            Assert.False(GUIManager.InputBlocked);
        }

        [Fact]
        public void ConfirmingABranchStoresItWithMessageAndEffects()
        {
            Fresh(PlayerClass.Mage);
            OpenPanel();
            // Before a branch is chosen, the Mage panel shows the three branch backgrounds in
            // order 0, 1, 2.
            Assert.Equal(new[] { "cdv_talent_bg_Mage_0", "cdv_talent_bg_Mage_1", "cdv_talent_bg_Mage_2" }, Pictures().Where(n => n.StartsWith("cdv_talent")));
            int seen = _boot.Messages.Count;
            Click("Choose Frost");
            // Choose only selects a branch; nothing is stored until Confirm is clicked.
            Assert.Null(Data(BranchSystem.KeyBranch));
            // Leftover despawn effects are destroyed first, so the later NotNull check can only
            // see an effect spawned by this confirm.
            for (GameObject fx; (fx = GameObject.Find("vfx_odin_despawn(Clone)")) != null;) Object.DestroyImmediate(fx);
            Click("CONFIRM - Embrace the Frost");
            // Frost is stored as branch 1, and after confirming the other branches' Choose buttons
            // are gone.
            Assert.Equal("1", Data(BranchSystem.KeyBranch));
            Assert.Contains("[Center] You embrace the Frost!", _boot.Messages.Skip(seen));
            Assert.NotNull(GameObject.Find("vfx_odin_despawn(Clone)"));
            Assert.Contains("Talent Constellation - Mage / Frost", PanelText);
            Assert.Null(FindButton("Choose Fire"));
        }

        [Fact]
        public void CallingOpensAtLevelTen()
        {
            Fresh(PlayerClass.Mage, level: 9, branch: 0);
            OpenPanel();
            // At level 9 the callings show as locked with no Choose button, and a direct
            // SetSubSpec call is refused with a message and stores nothing.
            Assert.Contains("your path splits at level 10", PanelText);
            Assert.Contains("Pyromancer - unlocks at level 10", PanelText);
            Assert.Null(FindButton("Choose Pyromancer"));
            int seen = _boot.Messages.Count;
            BranchSystem.SetSubSpec(P, 0);
            Assert.Contains("[Center] Your path splits at level 10", _boot.Messages.Skip(seen));
            Assert.Null(Data(BranchSystem.KeySubSpec));

            // Raising XP to the level-10 threshold and reopening the panel makes the callings
            // choosable; Flame Summoner is stored as sub-spec 1.
            P.m_customData["cdv_xp"] = ClassSystem.XpThreshold(10).ToString();
            Click("Close");
            OpenPanel();
            Click("Choose Flame Summoner");
            Click("CONFIRM - Become a Flame Summoner");
            Assert.Equal("1", Data(BranchSystem.KeySubSpec));
            Assert.Contains("[Center] You are now a Flame Summoner!", _boot.Messages.Skip(seen));
            Assert.Contains("SEALED CALLING  /  PYROMANCER", PanelText);
            Assert.NotNull(FindButton("cdv_node_smn_stokeforge"));
            // Once the calling is sealed, only the branch background and that calling's picture
            // remain.
            Assert.Equal(new[] { "cdv_talent_bg_Mage_0", "cdv_talent_calling_bg_flame-summoner" }, Pictures().Where(n => n.StartsWith("cdv_talent")));

            // Before a calling is chosen, each branch of each class shows its third of the atlas and both callings' pictures.
            foreach (PlayerClass cls in BranchSystem.Defs.Keys)
                for (int b = 0; b < BranchSystem.Defs[cls].Length; b++)
                {
                    Fresh(cls, level: 10, branch: b);
                    OpenPanel();
                    // Calling pictures use the raw name lower-cased with spaces replaced by
                    // hyphens, so Flame Summoner becomes cdv_talent_calling_bg_flame-summoner.
                    Assert.Equal(new[] { $"cdv_talent_bg_{cls}_{b}" }.Concat(BranchSystem.Defs[cls][b].Subs.Select(c => "cdv_talent_calling_bg_" + c.RawName.ToLowerInvariant().Replace(" ", "-"))),
                        Pictures().Where(n => n.StartsWith("cdv_talent")));
                }
        }

        [Fact]
        public void LearningANodeSpendsAPointOfTheLevel()
        {
            Fresh(PlayerClass.Mage, level: 3, branch: 0);
            OpenPanel();
            // Points equal the level: level 3 gives 3, and two ranks of Kindling leave 1 of 3.
            Assert.Contains("Talent points: <color=#ffdd55>3</color>/3", PanelText);
            Click("cdv_node_mage_pyro");
            Click("Learn (+1 rank)");
            Click("Learn (+1 rank)");
            // Two learns of one node are stored as a single pair with rank 2.
            Assert.Equal("mage_pyro:2", Data(TreeV2.Key));
            Assert.Contains("[Center] Talent learned: Kindling (2/4)", _boot.Messages);
            Assert.Contains("Talent points: <color=#ffdd55>1</color>/3", PanelText);
            Assert.Contains("<b>Kindling</b> (2/4)", PanelText);
        }

        /// <summary>A node the panel refuses shows the reason and no Learn button, and nothing is stored.</summary>
        [Theory]
        [InlineData(1, 0, -1, "mage_pyro:1", "mage_pyro", "No talent points available")]
        [InlineData(10, 0, -1, "mage_pyro:4", "mage_pyro", "Already at max rank")]
        [InlineData(10, 0, -1, "mage_pyro:2", "mg_kindling", "Requires 3 points spent in this tree")]
        [InlineData(10, 0, 0, "mage_pyro:3;dst_firepower:3", "mage_blazing", "Requires 4 points spent in this tree")]
        [InlineData(20, 0, -1, "mage_pyro:4;mg_kindling:2;fb_emberward:2;fb_warmblood:2", "fb_burningsoul", "Requires: Twin Flame")]
        [InlineData(10, -1, -1, null, "mage_pyro", "Embrace a path first")]
        [InlineData(10, 0, -1, null, "pyr_capstone", "This is not your path")]
        public void LearnRulesRefuseWithTheirReason(int level, int branch, int sub, string ranks, string node, string reason)
        {
            // Each row gives level, branch, sub-spec, stored ranks, the clicked node and the
            // expected reason. In the Twin Flame row, 4 + 2 + 2 + 2 = 10 ranks are spent at level
            // 20, yet a required node is missing.
            Fresh(PlayerClass.Mage, level, branch, sub, ranks);
            OpenPanel();
            Click("cdv_node_" + node);
            Assert.Contains("<color=#ffa680>" + reason + "</color>", PanelText);
            Assert.Null(FindButton("Learn (+1 rank)"));
            // The stored ranks must be exactly what Fresh wrote, including null.
            Assert.Equal(ranks, Data(TreeV2.Key));
        }

        [Fact]
        public void ResetTakesTheCoinsAndClearsRanksButKeepsThePath()
        {
            Fresh(PlayerClass.Mage, level: 10, branch: 0, sub: 0, ranks: "mage_pyro:3;dst_firepower:2");
            Coins = 99;
            OpenPanel();
            // With 99 coins the 100c reset is refused and changes nothing. With 130 coins it takes
            // 100 and leaves 30. It clears the ranks but keeps branch 0 and sub-spec 0, and all 10
            // points come back.
            Click("Reset talents (100c)");
            Assert.Contains("[Center] You need 100 coins to reset your talents", _boot.Messages);
            Assert.Equal("mage_pyro:3;dst_firepower:2", Data(TreeV2.Key));
            Assert.Equal(99, Coins);

            Coins = 130;
            Click("Reset talents (100c)");
            Assert.Equal(30, Coins);
            Assert.Null(Data(TreeV2.Key));
            Assert.Equal("0", Data(BranchSystem.KeyBranch));
            Assert.Equal("0", Data(BranchSystem.KeySubSpec));
            Assert.Contains("[Center] The gods return your talents", _boot.Messages);
            Assert.Contains("Talent points: <color=#ffdd55>10</color>/10", PanelText);
        }

        [Fact]
        public void ChangingPathTakesTheCoinsAndClearsRanksBranchAndCalling()
        {
            Fresh(PlayerClass.Mage, level: 10, branch: 2, sub: 1, ranks: "mage_fulm:2");
            Coins = 199;
            OpenPanel();
            // At 199 coins the path change is refused. Exactly 200 is accepted and leaves 0 coins,
            // and it clears the ranks, branch and calling, so the branch Choose buttons return.
            Click("Change path (200c)");
            Assert.Contains("[Center] You need 200 coins to change your path", _boot.Messages);
            Assert.Equal("2", Data(BranchSystem.KeyBranch));

            Coins = 200;
            Click("Change path (200c)");
            Assert.Equal(0, Coins);
            Assert.Null(Data(TreeV2.Key));
            Assert.Null(Data(BranchSystem.KeyBranch));
            Assert.Null(Data(BranchSystem.KeySubSpec));
            Assert.Contains("[Center] The gods open a new path before you", _boot.Messages);
            Assert.NotNull(FindButton("Choose Lightning"));
        }

        [Fact]
        public void ALearnedRankStrengthensTheAbility()
        {
            // The shared setting is saved and turned off here, and the finally restores it and
            // removes the target, so later tests see the config unchanged.
            EquipmentRestrictionMode restrictions = ClassiPlugin.EquipmentRestrictions.Value;
            ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Off;
            Fresh(PlayerClass.Berserker, level: 1, branch: 0);
            Character target = Object.Instantiate(ZNetScene.instance.GetPrefab("Greydwarf")).GetComponent<Character>();
            try
            {
                float Strike()
                {
                    // Each strike waits out the Crushing Blow cooldown plus 0.1 seconds and moves
                    // the target 3 units in front of the player, then returns the health lost to
                    // one cast.
                    Boot.Seconds(Abilities.GetCooldownRemaining("Crushing Blow") + 0.1f);
                    target.transform.position = P.transform.position + P.transform.forward * 3f;
                    float before = target.GetHealth();
                    Boot.Press(KeyCode.LeftShift, KeyCode.Alpha1);
                    return before - target.GetHealth();
                }
                float plain = Strike();
                Assert.True(plain > 0f);
                OpenPanel();
                Click("cdv_node_cr_crush");
                Click("Learn (+1 rank)");
                Click("Close");
                // Crushing Power: blunt damage x1.15 at 4 of 4 ranks, so one rank is x1.0375.
                Assert.Equal(plain * 1.0375f, Strike(), 3);
            }
            finally
            {
                ClassiPlugin.EquipmentRestrictions.Value = restrictions;
                Object.Destroy(target.gameObject);
                Boot.Frames(1);
            }
        }

        /// <summary>The once-a-second save migration: ids that are not the class's, ranks without a path and old data reset the ranks.</summary>
        [Theory]
        [InlineData(0, "mage_pyro:2;pyr_manawell:1", null, "mage_pyro:2;pyr_manawell:1", null)]
        [InlineData(0, "mage_pyro:2;cr_crush:1", null, null, "The gods reforged your path!")]
        [InlineData(-1, "mage_pyro:2", null, null, "The gods reforged your path!")]
        [InlineData(0, "mage_pyro:2", "cdv_spec", null, "The gods reforged your path!")]
        [InlineData(0, "mage_pyro:2", "cdv_talents", "mage_pyro:2", "The gods reforged your talents!")]
        public void MigrationDropsRanksThatDoNotFitTheClass(int branch, string ranks, string oldKey, string kept, string message)
        {
            // An optional old key is added. After a bit over a second the kept ranks are checked,
            // and in every row both old keys must be gone. For example, cdv_talents keeps
            // mage_pyro:2 with the talents message, while cdv_spec wipes the ranks.
            Fresh(PlayerClass.Mage, level: 10, branch: branch, ranks: ranks);
            if (oldKey != null) P.m_customData[oldKey] = "1";
            int seen = _boot.Messages.Count;
            Boot.Seconds(1.1f);
            Assert.Equal(kept, Data(TreeV2.Key));
            Assert.False(P.m_customData.ContainsKey("cdv_spec") || P.m_customData.ContainsKey("cdv_talents"));
            // When nothing needs migrating, no message of any kind may be added.
            if (message == null) Assert.Equal(seen, _boot.Messages.Count);
            else Assert.Contains(_boot.Messages.Skip(seen), m => m.Contains(message));
        }

        [Theory]
        [InlineData("pyr_capstone:1", true)]
        [InlineData("mage_pyro:4;pyr_asc_vigor:6", false)]
        public void OnlyACallingCapstoneCountsAsTheCapstone(string ranks, bool capstone)
        {
            // Only the pyr_capstone rank counts; a maxed branch node plus six ranks of
            // pyr_asc_vigor does not.
            Fresh(PlayerClass.Mage, level: 70, branch: 0, sub: 0, ranks: ranks);
            Assert.Equal(capstone, TalentSystem.HasCapstone(P));
        }
    }
}
