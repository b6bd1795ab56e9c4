/*
 * Checks what the plug-in draws on screen: the ability bar with key labels, costs, cooldowns and
 * wind-up dimming, the header prompt for the next choice, dragging and scaling the bar, and the
 * capstone aura lights. Hero, which the controller tests also use, resets the shared player to a
 * class, branch, calling and level. Drawn returns the text items the test GUI recorded. Tests that
 * change config values or the gamepad flag put them back in finally blocks.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ObleDor.Tests
{
    /// <summary>Sets the shared player up as a class on a branch and calling at a level, with cooldowns and the pad reset.</summary>
    static class Hero
    {
        /// <summary>
        /// The class is set to None and custom data is cleared before the new class is set, so no
        /// branch, calling or XP from an earlier setup survives. A branch or calling of -1 leaves
        /// that key unset. XP is then added up to the level's threshold; level 70 adds
        /// XpThreshold(70).
        /// </summary>
        public static Player Become(PlayerClass cls, int branch = -1, int calling = -1, int level = 1)
        {
            Player player = Boot.Instance.Player;
            ClassGUI.Close();
            TalentGUI.Close();
            ClassSystem.SetClass(player, PlayerClass.None);
            player.m_customData.Clear();
            ClassSystem.SetClass(player, cls);
            if (branch >= 0) player.m_customData[BranchSystem.KeyBranch] = branch.ToString();
            if (calling >= 0) player.m_customData[BranchSystem.KeySubSpec] = calling.ToString();
            ClassSystem.AddXp(player, ClassSystem.XpThreshold(level));
            Abilities.ClearCooldowns();
            // Stamina is filled, so cost and jump checks start from full.
            player.AddStamina(player.GetMaxStamina());
            ZInput.GamepadActive = false;
            return player;
        }

        /// <summary>
        /// Only the recorded items that carry text, in the order they were drawn.
        /// </summary>
        public static string[] Drawn() => GUI.Drawn.Where(i => i.Text != null).Select(i => i.Text).ToArray();
    }

    [Collection("Plug-in")]
    public class HudTests : PluginTest
    {
        [Fact]
        public void AbilityBarShowsKeysCostsCooldownWindUpAndPadLabels()
        {
            Hero.Become(PlayerClass.Berserker, 0, 0, 70);
            EquipmentRestrictionMode restrictions = ClassiPlugin.EquipmentRestrictions.Value;
            ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Off;
            try
            {
                // Shift+1 puts the first ability on cooldown, and Shift+6 starts the sixth one's
                // wind-up. The labels and icon alphas checked below reflect both.
                Boot.Press(KeyCode.LeftShift, KeyCode.Alpha1);
                Boot.Press(KeyCode.LeftShift, KeyCode.Alpha6);
                string[] drawn = Hero.Drawn();
                Assert.Contains(drawn, t => t.Contains("<b>Berserker - Juggernaut</b>") && t.Contains("XP MAX"));
                Assert.Contains("Shift+1", drawn);
                Assert.Contains("15S", drawn);
                Assert.Contains("5", drawn);
                Assert.Contains("Worldbreaker", drawn);
                GUI.Item[] icons = GUI.Drawn.Where(i => !string.IsNullOrEmpty(i.Texture)).ToArray();
                // Exactly eight textured icons must be drawn, with the first at full alpha and the
                // eighth at 0.25.
                Assert.Equal(8, icons.Length);
                Assert.Equal(1f, icons[0].Color.a);
                Assert.Equal(0.25f, icons[7].Color.a);
                // A D-pad press makes the pad active. The finally turns the pad flag off again,
                // and the first slot's label must now read LB+↑.
                ZInput.Press("JoyDPadUp");
                Boot.Frames(1);
                Assert.Contains("LB+↑", Hero.Drawn());
            }
            finally
            {
                ClassiPlugin.EquipmentRestrictions.Value = restrictions;
                ZInput.GamepadActive = false;
                // Two seconds let the wind-up end so it doesn't carry into the next test.
                Boot.Seconds(2f);
            }
        }

        /// <summary>
        /// Rows: no branch at level 1 prompts for the element, and branch 0 at level 10 prompts for
        /// the calling. Branch 0 at level 9 shows no prompt, so the calling prompt first appears at
        /// level 10.
        /// </summary>
        [Theory]
        [InlineData(-1, 1, "Choose your element! (T)")]
        [InlineData(0, 10, "Choose your calling! (T)")]
        [InlineData(0, 9, null)]
        public void HeaderPromptsTheNextChoiceOfTheWay(int branch, int level, string prompt)
        {
            Hero.Become(PlayerClass.Mage, branch, -1, level);
            Boot.Frames(1);
            string header = Hero.Drawn().First(t => t.StartsWith("<b>Mage"));
            if (prompt == null) Assert.DoesNotContain("Choose your", header);
            else Assert.Contains(prompt, header);
        }

        [Fact]
        public void DraggingTheBarWithTheInventoryOpenSavesItsOffsetAndScale()
        {
            Hero.Become(PlayerClass.Berserker, 0, 0);
            Boot.Frames(1);
            Rect key = GUI.Drawn.First(i => i.Text == "Shift+1").Rect;
            // The grab point is 20 px past the yMax edge of the Shift+1 label.
            Vector2 grab = new Vector2(key.center.x, key.yMax + 20f);
            // Without the inventory open the drag must be ignored, so the X offset stays 0.
            Drag(grab, grab + new Vector2(120f, -40f));
            Assert.Equal(0f, ClassiPlugin.HudOffsetX.Value);
            // Tab opens the inventory. The finally presses Tab again to close it.
            Boot.Press(KeyCode.Tab);
            try
            {
                Drag(grab, grab + new Vector2(120f, -40f));
                Assert.Equal(120f, ClassiPlugin.HudOffsetX.Value);
                Assert.Equal(-40f, ClassiPlugin.HudOffsetY.Value);
                Rect handle = GUI.Drawn.First(i => i.Text == "◢").Rect;
                // Dragging the ◢ handle 65 px along both axes must give a scale of 1.25.
                Drag(handle.center, handle.center + new Vector2(65f, 65f));
                Assert.Equal(1.25f, ClassiPlugin.AbilityBarScale.Value, 3);
                // The config file must already hold all three new values, so each change is saved
                // when it is made.
                string cfg = File.ReadAllText(Boot.Instance.ConfigFile);
                Assert.Contains("AbilityBarOffsetX = 120", cfg);
                Assert.Contains("AbilityBarOffsetY = -40", cfg);
                Assert.Contains("AbilityBarScale = 1.25", cfg);
            }
            finally
            {
                Boot.Press(KeyCode.Tab);
                ClassiPlugin.HudOffsetX.Value = 0f;
                ClassiPlugin.HudOffsetY.Value = 0f;
                ClassiPlugin.AbilityBarScale.Value = 1f;
            }
        }

        static void Drag(Vector2 from, Vector2 to)
        {
            // A press, a move to the end point and a release, each followed by its own frame.
            foreach ((EventType type, Vector2 at) in new[] { (EventType.MouseDown, from), (EventType.MouseDrag, to), (EventType.MouseUp, to) })
            {
                Event.Send(type, at);
                Boot.Frames(1);
            }
        }

        [Theory]
        [InlineData(CapstoneAuraVisibility.All, true, true)]
        [InlineData(CapstoneAuraVisibility.OthersOnly, false, true)]
        [InlineData(CapstoneAuraVisibility.Off, false, false)]
        public void CapstoneAuraLightsEveryPlayerWithOneAsTheSettingAllows(CapstoneAuraVisibility visibility, bool own, bool other)
        {
            Player player = Hero.Become(PlayerClass.Berserker, 0, 0);
            // Records the capstone of branch 0's first calling in the talent data with the value
            // 1.
            player.m_customData[TreeV2.Key] = BranchSystem.Defs[PlayerClass.Berserker][0].Subs[0].CapstoneId + ":1";
            Player friend = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), new Vector3(4f, 0f, 0f), Quaternion.identity).GetComponent<Player>();
            // The friend's network data marks it as holding a Mage aura.
            friend.m_nview.GetZDO().Set("cdv_aura", (int)PlayerClass.Mage);
            // Binding a section and key that are already bound returns the existing entry, so this
            // edits the live setting.
            var setting = ClassiPlugin.Instance.Config.Bind("Accessibility", "CapstoneAuraVisibility", CapstoneAuraVisibility.All);
            setting.Value = visibility;
            try
            {
                // Waits just over a second for the aura to update. The player's own aura must be
                // published as the Berserker class number.
                Boot.Seconds(1.1f);
                Assert.Equal((int)PlayerClass.Berserker, player.m_nview.GetZDO().GetInt("cdv_aura"));
                // Own aura light is (1, 0.45, 0.25) for the Berserker and (0.45, 0.65, 1) for the
                // Mage friend. Null means no aura light object was found.
                Assert.Equal(own ? new Color(1f, 0.45f, 0.25f) : (Color?)null, AuraLight(player));
                Assert.Equal(other ? new Color(0.45f, 0.65f, 1f) : (Color?)null, AuraLight(friend));
            }
            finally
            {
                setting.Value = CapstoneAuraVisibility.All;
                Object.Destroy(friend.gameObject);
                player.m_customData.Remove(TreeV2.Key);
                // Waits again after removing the talent data, before the next test runs.
                Boot.Seconds(1.1f);
            }
        }

        /// <summary>
        /// Null when the player has no child named cdv_capstone_aura.
        /// </summary>
        static Color? AuraLight(Player player) => player.transform.Find("cdv_capstone_aura")?.GetComponent<Light>().color;
    }
}
