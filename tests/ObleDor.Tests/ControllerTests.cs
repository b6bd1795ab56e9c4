/*
 * Drives the plug-in through simulated gamepad and keyboard input and checks what each press does.
 * It covers ability chords on the pad, turning the class carousel and opening its codex, moving
 * focus in the talent window, hotbar keys against ability chords, and a wind-up that must not
 * release the Forsaken power. Pad presses the buttons through ZInput and then advances one frame
 * so the plug-in's update sees them. Tests that change the equipment-restriction setting or open a
 * window put them back in finally blocks, and most also switch the gamepad flag off, so later
 * tests in the shared "Plug-in" collection start from keyboard input.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public class ControllerTests : PluginTest
    {
        /// <summary>
        /// Presses all the given buttons together, then runs exactly one frame. An assertion right
        /// after a Pad call therefore sees the result of that frame.
        /// </summary>
        static void Pad(params string[] buttons) { ZInput.Press(buttons); Boot.Frames(1); }
        /// <summary>
        /// Reads the label of the first active button in the front GUI layer whose text starts with
        /// "Choose ". First throws when there is none, so this only works while the class window is
        /// open.
        /// </summary>
        static string ChooseButton() => GUIManager.CustomGUIFront.GetComponentsInChildren<Button>(false).Select(b => b.GetComponentInChildren<Text>().text).First(t => t.StartsWith("Choose "));
        /// <summary>
        /// The object the Unity event system currently has focused, which pad navigation moves.
        /// </summary>
        static GameObject Selected() => EventSystem.current.currentSelectedGameObject;

        [Fact]
        public void HoldingLbCastsTheMappedAbilitiesWithoutJumpingAndOpensTalents()
        {
            // Berserker on branch 0, calling 0, at level 70, so the sixth mapped ability used
            // below can be cast.
            Player player = Hero.Become(PlayerClass.Berserker, 0, 0, 70);
            SpellDef[] spells = Abilities.GetSpells(player);
            // Restrictions are turned off so the casts don't depend on what is wielded. The old
            // value goes back in finally.
            EquipmentRestrictionMode restrictions = ClassiPlugin.EquipmentRestrictions.Value;
            ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Off;
            try
            {
                // LB held with D-pad up casts the first mapped ability, and its cooldown shows
                // that it fired.
                Pad("JoyAltKeys", "JoyDPadUp");
                Assert.True(Abilities.GetCooldownRemaining(spells[0].RawName) > 0f);
                float stamina = player.GetStamina();
                // A alone is a jump, and the stamina drop proves it.
                Pad("JoyButtonA");
                Assert.True(player.GetStamina() < stamina);
                stamina = player.GetStamina();
                // With LB held, A maps to the sixth ability's wind-up instead of a jump. Stamina
                // may regenerate here but must not fall.
                Pad("JoyAltKeys", "JoyButtonA");
                Assert.True(Abilities.IsChanneling);
                Assert.Equal(spells[5].Name, Abilities.ChannelSpellName);
                Assert.True(player.GetStamina() >= stamina);
                // Waits until the wind-up is over before sending the talent chord.
                Boot.Seconds(2f);
                Pad("JoyAltKeys", "JoyButtonY");
                Assert.True(TalentGUI.IsOpen);
                Pad("JoyButtonB");
                Assert.False(TalentGUI.IsOpen);
            }
            finally
            {
                ClassiPlugin.EquipmentRestrictions.Value = restrictions;
                TalentGUI.Close();
                ZInput.GamepadActive = false;
            }
        }

        [Fact]
        public void PadTurnsTheClassCarouselShowsItsCodexAndChooses()
        {
            // A classless player, so the carousel offers a class to choose.
            Player player = Hero.Become(PlayerClass.None);
            ClassGUI.Open();
            try
            {
                string first = ChooseButton();
                // D-pad right turns the carousel, so the button label must change.
                Pad("JoyDPadRight");
                string shown = ChooseButton();
                Assert.NotEqual(first, shown);
                Pad("JoyButtonY");
                // Substring(7) drops the seven-character "Choose " prefix, e.g. "Choose Mage"
                // gives "Mage", and the codex title must end with that name.
                Assert.Contains(Texts(), t => t.StartsWith("Class Codex") && t.EndsWith(shown.Substring(7)));
                // B leaves the codex, then A chooses the class in view, which must become the
                // player's class.
                Pad("JoyButtonB");
                Pad("JoyButtonA");
                Assert.Equal(shown, "Choose " + ClassSystem.GetClass(player));
            }
            finally
            {
                ClassGUI.Close();
                ZInput.GamepadActive = false;
            }
        }

        [Fact]
        public void PadMovesTalentFocusPressesTheNodeAndCloses()
        {
            Hero.Become(PlayerClass.Mage);
            try
            {
                // LB+Y opens the talent window. An extra frame passes before the first focus is
                // read.
                Pad("JoyAltKeys", "JoyButtonY");
                Boot.Frames(1);
                GameObject from = Selected();
                Pad("JoyDPadRight");
                GameObject to = Selected();
                // D-pad right must move focus to a node further right on screen.
                Assert.True(to.transform.position.x > from.transform.position.x);
                string[] before = Texts();
                // A presses the focused node. The drawn texts must then change while focus stays
                // on the node with the same name.
                Pad("JoyButtonA");
                Boot.Frames(1);
                Assert.NotEqual(before, Texts());
                Assert.Equal(to.name, Selected().name);
                Pad("JoyButtonB");
                Assert.False(TalentGUI.IsOpen);
            }
            finally
            {
                TalentGUI.Close();
                ZInput.GamepadActive = false;
            }
        }

        /// <summary>
        /// Rows: a Berserker pressing Shift+1 makes an ability chord, so the club stays unequipped.
        /// A Berserker pressing plain 1, and a classless player pressing Shift+1, both equip the
        /// club.
        /// </summary>
        [Theory]
        [InlineData(PlayerClass.Berserker, true, false)]
        [InlineData(PlayerClass.Berserker, false, true)]
        [InlineData(PlayerClass.None, true, true)]
        public void HotbarKeyUsesTheItemUnlessAnAbilityChordIsHeld(PlayerClass cls, bool shift, bool used)
        {
            Player player = Hero.Become(cls, 0, 0);
            player.UnequipAllItems();
            // The inventory is emptied, so the club added next is the only item in it.
            player.GetInventory().GetAllItems().Clear();
            ItemDrop.ItemData club = player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Club"), 1);
            if (shift) Boot.Press(KeyCode.LeftShift, KeyCode.Alpha1);
            else Boot.Press(KeyCode.Alpha1);
            Assert.Equal(used, player.m_rightItem == club);
            // Leaves the player bare-handed for the next test.
            player.UnequipAllItems();
        }

        [Fact]
        public void ModWindUpDoesNotReleaseTheForsakenPowerButThePowerKeyDoes()
        {
            Player player = Hero.Become(PlayerClass.Berserker, 0, 0, 70);
            EquipmentRestrictionMode restrictions = ClassiPlugin.EquipmentRestrictions.Value;
            ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Off;
            int used = player.PowersUsed.Count;
            try
            {
                // Shift+6 starts the sixth ability's wind-up.
                Boot.Press(KeyCode.LeftShift, KeyCode.Alpha6);
                Assert.True(Abilities.IsChanneling);
                // Two seconds later the wind-up is over, and it must not have added to PowersUsed.
                Boot.Seconds(2f);
                Assert.Equal(used, player.PowersUsed.Count);
                // F, the power key, does use the power. The extra frame lets the count update
                // before it is read.
                Boot.Press(KeyCode.F);
                Boot.Frames(1);
                Assert.Equal(used + 1, player.PowersUsed.Count);
            }
            finally
            {
                ClassiPlugin.EquipmentRestrictions.Value = restrictions;
            }
        }
    }
}
