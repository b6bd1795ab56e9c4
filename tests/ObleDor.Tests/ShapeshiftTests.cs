/*
 * Exercises the druid's wild forms in the shared booted game. Each test starts from a druid on
 * branch 0 with 20000 XP and extra stamina. Spells are cast by finding their slot in the ability
 * roster and pressing Shift with the matching number key. Each form is then checked through
 * several layers: the form ShapeshiftSystem reports, the cdv_form integer on the player's ZDO, the
 * SE_CDV_Forma status effect, the BeastPuppet child object and the centre messages.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public class ShapeshiftTests : PluginTest
    {
        readonly Player _player = Boot.Instance.Player;

        /// <summary>
        /// Runs before every test in this class, so each test starts as a druid on branch 0 with
        /// 20000 XP and 1000 added stamina; sub-specs are set inside the tests that need them.
        /// </summary>
        public ShapeshiftTests()
        {
            ClassSystem.SetClass(_player, PlayerClass.Druid);
            BranchSystem.SetBranch(_player, 0);
            ClassSystem.AddXp(_player, 20000);
            _player.AddStamina(1000f);
        }

        void Cast(string spell)
        {
            // The key comes from the spell's position in the roster: index 0 is pressed as Alpha1
            // and index 2 as Alpha3, because the KeyCode digit values are consecutive.
            int index = Array.FindIndex(Abilities.GetSpells(_player), s => s.Name == spell);
            Assert.True(index >= 0, spell + " is not in the roster");
            // The wait and the stamina top-up come before every press, so an earlier cast's
            // cooldown or stamina cost does not stop this one; the second Wolf Form cast depends
            // on this to toggle back.
            Boot.Seconds(20f);
            _player.AddStamina(1000f);
            Boot.Press(KeyCode.LeftShift, KeyCode.Alpha1 + index);
        }

        [Fact]
        public void CastingAFormSpellShiftsAndCastingAgainReturns()
        {
            BranchSystem.SetSubSpec(_player, 0);
            Cast("Wolf Form");
            // The ZDO stores the WildForm value cast to int, which is what other clients would
            // read.
            Assert.Equal(WildForm.Wolf, ShapeshiftSystem.LocalForm(_player));
            Assert.True(_player.GetSEMan().HaveStatusEffect("SE_CDV_Forma"));
            Assert.Equal((int)WildForm.Wolf, _player.m_nview.GetZDO().GetInt("cdv_form"));
            Assert.NotNull(_player.GetComponentInChildren<BeastPuppet>());
            Assert.Contains("[Center] Wolf Form", Boot.Instance.Messages);
            // Casting the same form spell again must return to WildForm.None and remove both the
            // status effect and the BeastPuppet child.
            Cast("Wolf Form");
            Assert.Equal(WildForm.None, ShapeshiftSystem.LocalForm(_player));
            Assert.False(_player.GetSEMan().HaveStatusEffect("SE_CDV_Forma"));
            Assert.Null(_player.GetComponentInChildren<BeastPuppet>());
        }

        [Fact]
        public void LeavingTheDruidClassDropsTheForm()
        {
            ShapeshiftSystem.EnterForm(_player, WildForm.Bear);
            ClassSystem.SetClass(_player, PlayerClass.Mage);
            // The form is checked only after one frame, so it may be dropped either inside
            // SetClass or on the next frame update.
            Boot.Frames(1);
            Assert.Equal(WildForm.None, ShapeshiftSystem.LocalForm(_player));
        }

        [Fact]
        public void RavenClimbsOnJumpCannotAttackAndLandsWhenExhausted()
        {
            Cast("Raven Form");
            Assert.Equal(WildForm.Raven, ShapeshiftSystem.LocalForm(_player));
            // Space is pressed on 30 frames in a row, and the player is expected to rise above y =
            // 3 from that alone.
            for (int i = 0; i < 30; i++) { Input.Press(KeyCode.Space); Boot.Frames(1); }
            Assert.True(_player.transform.position.y > 3f);
            Assert.False(_player.StartAttack(null, false));
            Assert.Contains(Boot.Instance.Messages, m => m.Contains("You cannot attack in Raven Form"));
            // Draining 1000 stamina and waiting 3 seconds is expected to end the form, bring the
            // player to the ground and post a Too exhausted message.
            _player.UseStamina(1000f);
            Boot.Seconds(3f);
            Assert.Equal(WildForm.None, ShapeshiftSystem.LocalForm(_player));
            Assert.True(_player.IsOnGround());
            Assert.Contains(Boot.Instance.Messages, m => m.Contains("Too exhausted"));
        }

        [Fact]
        public void BearTalentsRaiseHealthAndTheCapstoneCutsDamage()
        {
            BranchSystem.SetSubSpec(_player, 1);
            float baseHealth = _player.GetMaxHealth();
            // Ranks are id:rank pairs joined by semicolons; these health ranks are expected to
            // give 1.15 times the base, so a base of 100 becomes 115.
            _player.m_customData["cdv_talents2"] = "wb_health:2;wb_health2:1;wb_capstone:1";
            ShapeshiftSystem.EnterForm(_player, WildForm.Bear);
            Assert.Equal(baseHealth * 1.15f, _player.GetMaxHealth(), 3);
            float withCapstone = DamageTaken();
            // The same string without the capstone is used for the second hit, so only the
            // capstone can account for the lower damage.
            _player.m_customData["cdv_talents2"] = "wb_health:2;wb_health2:1";
            Assert.True(withCapstone < DamageTaken());
        }

        float DamageTaken()
        {
            // Health is refilled first, so each call measures one 40-point hit from full, and the
            // result is the damage left after any reductions.
            _player.SetHealth(_player.GetMaxHealth());
            HitData hit = new HitData();
            hit.m_damage.m_damage = 40f;
            _player.Damage(hit);
            return _player.GetMaxHealth() - _player.GetHealth();
        }

        [Fact]
        public void AnotherPlayersSyncedFormIsMirrored()
        {
            GameObject other = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), new Vector3(4, 0, 0), Quaternion.identity);
            Player remote = other.GetComponent<Player>();
            // Only the synced ZDO field is set on the spawned player, so the Bear form and puppet
            // it must show after a bit over a second come from reading that value.
            remote.m_nview.GetZDO().Set("cdv_form", (int)WildForm.Bear);
            Boot.Seconds(1.1f);
            Assert.Equal(WildForm.Bear, ShapeshiftSystem.LocalForm(remote));
            Assert.NotNull(remote.GetComponentInChildren<BeastPuppet>());
            // The extra player is destroyed and a frame is let pass, so it does not remain in the
            // shared game for the next test.
            UnityEngine.Object.Destroy(other);
            Boot.Frames(1);
        }
    }
}
