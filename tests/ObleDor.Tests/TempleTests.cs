/*
 * Drives the class temple through the plug-in's interface against the one shared player. Each test
 * first closes the panel or resets the player's class and custom data, because the panel state and
 * the player outlive every test. The tests then check which keys are written into the player's
 * custom data.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ObleDor.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never touch the
    /// shared player and panel at the same time as the other test classes in this collection.
    /// </summary>
    [Collection("Plug-in")]
    public class TempleTests : PluginTest
    {
        readonly Player _player = Boot.Instance.Player;


        /// <summary>
        /// Closes the panel, sets the class to None and clears all custom data, including stored XP
        /// and the temple spot, so that the panel opens as it would for a new character.
        /// </summary>
        void OpenTempleAsNewPlayer()
        {
            ClassGUI.Close();
            ClassSystem.SetClass(_player, PlayerClass.None);
            _player.m_customData.Clear();
            ClassGUI.Open();
        }

        [Fact]
        public void BuiltTempleOpensTheClassPanelAndRemembersTheSpot()
        {
            ClassGUI.Close();
            Inventory inv = _player.GetInventory();
            // Twenty wood and twenty stone are given, and the check below shows that placing the
            // temple uses all twenty wood.
            inv.AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 20);
            inv.AddItem(ObjectDB.instance.GetItemPrefab("Stone"), 20);
            GameObject temple = World.PlacePiece(_player, "piece_cdv_tempio", new Vector3(3, 0, 0));
            Assert.NotNull(temple);
            Assert.Equal(0, inv.CountItems("$item_wood"));
            // The test waits one frame after placing the temple before it interacts with it.
            Boot.Frames(1);
            Assert.True(temple.GetComponent<TempleInteract>().Interact(_player, false, false));
            Assert.True(ClassGUI.IsOpen);
            Assert.True(_player.m_customData.ContainsKey("cdv_temple_spot"));
            Boot.Press(KeyCode.Escape);
            Assert.False(ClassGUI.IsOpen);
            Object.Destroy(temple);
        }

        [Fact]
        public void ChoosingAClassStoresItAndTheCodexListsItsSpells()
        {
            OpenTempleAsNewPlayer();
            var art = Pictures().ToList();
            // The first page and six more presses show seven pages, so every class's art must
            // appear once across the cycle.
            for (int i = 0; i < 6; i++) { Click(">"); art.AddRange(Pictures()); }
            foreach (string cls in new[] { "mage", "berserker", "necromancer", "druid", "einherjar", "guardian", "ranger" })
                Assert.Contains("cdv_class_art_" + cls, art);
            // A seventh press wraps back to the page that offers Mage.
            Click(">");
            Click("Choose Mage");
            Assert.Equal(PlayerClass.Mage, ClassSystem.GetClass(_player));
            Assert.Equal("Mage", _player.m_customData["cdv_classe"]);
            Assert.Contains(Boot.Instance.Messages, m => m.Contains("You have chosen the way of the Mage!"));
            Click("Open class codex");
            Assert.Contains("Fireball", Texts());
            Assert.Contains("Meteor Shower", Texts());
            ClassGUI.Close();
        }

        [Fact]
        public void SwitchingAwayAndBackRestoresTheFirstClassProgress()
        {
            OpenTempleAsNewPlayer();
            Click("Choose Mage");
            // The 500 XP are needed to check the saved value under cdv_xp_Mage after the switch.
            ClassSystem.AddXp(_player, 500);
            int mageLevel = ClassSystem.GetLevel(_player);
            Click("Change your way (progress saved)");
            Boot.Press(KeyCode.RightArrow);
            Click("Choose Berserker");
            // The new class starts again at level 1, while the Mage's XP stays stored under its
            // own key.
            Assert.Equal(1, ClassSystem.GetLevel(_player));
            Assert.Equal("500", _player.m_customData["cdv_xp_Mage"]);
            Click("Change your way (progress saved)");
            Boot.Press(KeyCode.LeftArrow);
            Click("Choose Mage");
            Assert.Equal(mageLevel, ClassSystem.GetLevel(_player));
            Assert.Contains(Texts(), t => t.Contains("Way of the Mage") && t.Contains("500"));
            ClassGUI.Close();
        }

        [Theory]
        [InlineData("Mago", PlayerClass.Mage)]
        [InlineData("Skald", PlayerClass.Druid)]
        [InlineData("Ranger", PlayerClass.Ranger)]
        [InlineData("Wizard", PlayerClass.None)]
        public void StoredClassNamesMigrateAndUnknownReadsAsNone(string stored, PlayerClass expected)
        {
            var data = _player.m_customData;
            // The stored class is saved and put back afterwards, because the player is shared with
            // the other tests.
            string kept = data.TryGetValue("cdv_classe", out string k) ? k : null;
            data["cdv_classe"] = stored;
            Assert.Equal(expected, ClassSystem.GetClass(_player));
            if (kept == null) data.Remove("cdv_classe"); else data["cdv_classe"] = kept;
        }
    }
}
