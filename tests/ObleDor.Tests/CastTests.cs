/*
 * Tests casting and its outcomes on the shared Boot player, through key presses,
 * Abilities.CastSpell and received RPCs. Become rebuilds the character before each case: it
 * removes other creatures, minions, zones and domes, then sets class, level, branch and calling,
 * the item in hand and the pools. This class does not derive from PluginTest, so Boot.Reset does
 * not run for it, but its "Plug-in" collection keeps it serial with the other plug-in tests. Tests
 * that change a config value or a global key restore it in a finally block, because later tests
 * read the same settings.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public class CastTests
    {
        /// <summary>
        /// Reading Boot.Instance here boots the plug-in if no earlier test has done so.
        /// </summary>
        readonly Player _player = Boot.Instance.Player;

        /// <summary>A fresh character of the class at the level, with its branch and calling, the item in hand, full pools, and nothing else around.</summary>
        void Become(PlayerClass cls, int branch, int sub, int level, string item)
        {
            while (Abilities.IsChanneling) Boot.Frames(1);
            // The loop above lets any channel left by the previous test end before anything is
            // reset.
            ShapeshiftSystem.ExitForm(_player, true);
            Abilities.DespawnAllMinions();
            foreach (Character c in Character.GetAllCharacters().Where(c => c != _player).ToList()) Object.Destroy(c.gameObject);
            foreach (SanctuaryZone z in Object.FindObjectsByType<SanctuaryZone>(FindObjectsSortMode.None)) Object.Destroy(z.gameObject);
            foreach (RuneDome d in Object.FindObjectsByType<RuneDome>(FindObjectsSortMode.None)) Object.Destroy(d.gameObject);
            // One frame lets the Destroy calls above take effect before the class is changed.
            Boot.Frames(1);
            Abilities.ClearCooldowns();
            // The class goes to None and the custom data is cleared before the new class is set,
            // so nothing stored for the old character carries over.
            ClassSystem.SetClass(_player, PlayerClass.None);
            _player.m_customData.Clear();
            ClassSystem.SetClass(_player, cls);
            // Adding XpThreshold(level) raises the class to that level. Level 1 adds nothing.
            if (level > 1) ClassSystem.AddXp(_player, ClassSystem.XpThreshold(level));
            BranchSystem.SetBranch(_player, branch);
            BranchSystem.SetSubSpec(_player, sub);
            _player.UnequipAllItems();
            // A clone of the prefab's item data is equipped, not the prefab's own ItemData.
            if (item != null) _player.EquipItem(ObjectDB.instance.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData.Clone());
            _player.transform.position = Vector3.zero;
            _player.transform.rotation = Quaternion.identity;
            _player.GetSEMan().RemoveAllStatusEffects();
            _player.SetHealth(_player.GetMaxHealth());
            // The game sets the Eitr pool when food changes: eat again so the class reserve counts.
            _player.m_foods.Clear();
            _player.EatFood(ObjectDB.instance.GetItemPrefab("QueensJam").GetComponent<ItemDrop>().m_itemData);
            _player.AddEitr(1000f);
            _player.AddStamina(1000f);
        }

        static Character Spawn(string prefab, Vector3 at) =>
            Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.identity).GetComponent<Character>();

        /// <summary>
        /// Gives null when no message has been shown yet.
        /// </summary>
        string LastMessage => _player.Messages.Count == 0 ? null : _player.Messages[_player.Messages.Count - 1].text;

        /// <summary>
        /// Each value is written according to its runtime type. Any value that is not a string,
        /// Vector3 or int is unboxed as float, so it must be a boxed float.
        /// </summary>
        static ZPackage Pkg(params object[] values)
        {
            ZPackage pkg = new ZPackage();
            foreach (object v in values)
                if (v is string s) pkg.Write(s); else if (v is Vector3 p) pkg.Write(p); else if (v is int i) pkg.Write(i); else pkg.Write((float)v);
            return pkg;
        }

        /// <summary>
        /// The player faces +z after Become, so the Greydwarf 5 m along z is straight ahead.
        /// Precision 0 compares the cost and the cooldown rounded to whole numbers.
        /// </summary>
        [Fact]
        public void ShiftOneCastsFireballPayingEitrStoringTheCooldownAndBurningTheCreatureAhead()
        {
            Become(PlayerClass.Mage, 0, -1, 1, "StaffFireball");
            Character foe = Spawn("Greydwarf", new Vector3(0f, 0f, 5f));
            float eitr = _player.GetEitr();
            Boot.Press(KeyCode.LeftShift, KeyCode.Alpha1);
            Assert.Equal(20f, eitr - _player.GetEitr(), 0);
            Assert.Equal(6f, Abilities.GetCooldownRemaining("Fireball"), 0);
            Boot.Seconds(1f);
            Assert.True(foe.GetHealth() < foe.GetMaxHealth());
            Object.Destroy(foe.gameObject);
        }

        /// <summary>
        /// Columns: class, branch, calling, level, item, whether pools stay full, a slot cast first
        /// (-1 for none), the slot tried, and the expected message (null means no new message). For
        /// example, the row casting slot 0 first makes the second Fireball meet its 6 s cooldown.
        /// In the first row, slot 8 is past the roster, so the cast does nothing.
        /// </summary>
        [Theory]
        [InlineData(PlayerClass.Mage, 0, -1, 1, "StaffFireball", true, -1, 8, null)]
        [InlineData(PlayerClass.Druid, 0, 0, 10, null, true, 0, 1, "You cannot attack in Raven Form - land first")]
        [InlineData(PlayerClass.Mage, 0, 0, 10, "StaffFireball", true, -1, 2, "Flame Wave: Unlocks at level 20")]
        [InlineData(PlayerClass.Mage, 0, 0, 70, "StaffFireball", true, -1, 7, "Convergence of the Nine Realms: Complete the Ascension at the Temple")]
        [InlineData(PlayerClass.Mage, 0, -1, 1, "StaffFireball", true, 0, 0, "Fireball on cooldown (6s)")]
        [InlineData(PlayerClass.Ranger, 0, 0, 10, "CrossbowArbalest", true, -1, 0, "Requires a bow")]
        [InlineData(PlayerClass.Mage, 0, -1, 1, "StaffFireball", false, -1, 0, "Not enough Eitr")]
        [InlineData(PlayerClass.Berserker, 0, -1, 1, "SledgeIron", false, -1, 0, "Not enough stamina")]
        [InlineData(PlayerClass.Mage, 0, 0, 60, "StaffFireball", true, 5, 6, "Already casting Phoenix Descent...")]
        public void ARefusedCastSaysWhyAndCostsNothing(PlayerClass cls, int branch, int sub, int level, string item, bool pools, int first, int index, string message)
        {
            Become(cls, branch, sub, level, item);
            if (!pools) { _player.UseEitr(1000f); _player.UseStamina(1000f); }
            if (first >= 0) Abilities.CastSpell(_player, first);
            SpellDef[] spells = Abilities.GetSpells(_player);
            // A slot past the roster has no cooldown to read, and the check after the cast is
            // skipped for it.
            float cooldown = index < spells.Length ? Abilities.GetCooldownRemaining(spells[index].RawName) : 0f;
            float stamina = _player.GetStamina(), eitr = _player.GetEitr();
            // The count is kept so that a null message row can assert that nothing new was shown.
            int shown = _player.Messages.Count;
            Abilities.CastSpell(_player, index);
            if (message == null) Assert.Equal(shown, _player.Messages.Count);
            else Assert.Equal(message, LastMessage);
            Assert.Equal(stamina, _player.GetStamina());
            Assert.Equal(eitr, _player.GetEitr());
            if (index < spells.Length) Assert.Equal(cooldown, Abilities.GetCooldownRemaining(spells[index].RawName));
        }

        [Theory]
        [InlineData(EquipmentRestrictionMode.Off, "SwordIron", null)]
        [InlineData(EquipmentRestrictionMode.Class, "CrossbowArbalest", null)]
        [InlineData(EquipmentRestrictionMode.Class, "SwordIron", "Requires a bow or crossbow")]
        public void TheEquipmentSettingDecidesWhatTheHandsMustHold(EquipmentRestrictionMode mode, string item, string refusal)
        {
            EquipmentRestrictionMode rule = ClassiPlugin.EquipmentRestrictions.Value;
            ClassiPlugin.EquipmentRestrictions.Value = mode;
            try
            {
                Become(PlayerClass.Ranger, 0, 0, 10, item);
                Abilities.CastSpell(_player, 0);
                // A cooldown above zero is taken as proof that Marked Shot was cast.
                Assert.Equal(refusal == null, Abilities.GetCooldownRemaining("Marked Shot") > 0f);
                if (refusal != null) Assert.Equal(refusal, LastMessage);
            }
            finally { ClassiPlugin.EquipmentRestrictions.Value = rule; }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("move")]
        [InlineData("hit")]
        public void AChannelPaysAndStartsItsCooldownOnlyIfNothingInterruptsIt(string interrupt)
        {
            // At level 60 on this branch, slot 6 is Meteor Shower, as the roster test lists.
            Become(PlayerClass.Mage, 0, 0, 60, "StaffFireball");
            float eitr = _player.GetEitr();
            Abilities.CastSpell(_player, 6);
            Assert.True(Abilities.IsChanneling);
            Boot.Seconds(1f);
            // While the channel runs, no cooldown is set yet.
            Assert.Equal(0f, Abilities.GetCooldownRemaining("Meteor Shower"));
            // Moving 1 m or taking 1 blunt damage partway through is what the test expects to
            // interrupt the channel.
            if (interrupt == "move") _player.transform.position += Vector3.right;
            if (interrupt == "hit") { HitData hit = new HitData(); hit.m_damage.m_blunt = 1f; _player.Damage(hit); }
            // Together with the second before, 3 s have passed, and the test expects the channel
            // to be over whether or not it was interrupted.
            Boot.Seconds(2f);
            Assert.False(Abilities.IsChanneling);
            if (interrupt == null)
            {
                Assert.True(Abilities.GetCooldownRemaining("Meteor Shower") > 50f);
                Assert.True(eitr - _player.GetEitr() > 70f);
            }
            else
            {
                Assert.Equal("Meteor Shower interrupted!", LastMessage);
                Assert.Equal(0f, Abilities.GetCooldownRemaining("Meteor Shower"));
                // The check is >= rather than equal, so Eitr may have regenerated, but none may
                // have been spent.
                Assert.True(_player.GetEitr() >= eitr);
            }
        }

        [Theory]
        [InlineData(PlayerClass.Mage, 0, 0, "Fireball@1,Ring of Fire@10,Flame Wave@20,Solar Brand@30,Pillar of Flame@40,Phoenix Descent@50,Meteor Shower@60,Convergence of the Nine Realms@70")]
        [InlineData(PlayerClass.Guardian, 2, -1, "Blessing of Light@1")]
        [InlineData(PlayerClass.Druid, -1, -1, "")]
        public void TheBranchAndCallingGiveTheRoster(PlayerClass cls, int branch, int sub, string roster)
        {
            Become(cls, branch, sub, 10, null);
            // The roster is written as RawName@UnlockLevel joined by commas. A branch of -1 in the
            // Druid row gives an empty string.
            Assert.Equal(roster, string.Join(",", Abilities.GetSpells(_player).Select(s => s.RawName + "@" + s.UnlockLevel)));
        }

        /// <summary>
        /// Each effect names the check below: damage, heal, zone, dome, taunt or moved, and any
        /// other value is a status effect the player must have. ahead is how far along z the trolls
        /// stand, 5 m unless given.
        /// </summary>
        [Theory]
        [InlineData(PlayerClass.Mage, 0, -1, 1, 0, "damage")]                // Fireball: a projectile
        [InlineData(PlayerClass.Mage, 1, 1, 20, 2, "SE_CDV_Brina")]           // Frost Armor
        [InlineData(PlayerClass.Mage, 1, 1, 10, 1, "dome")]                   // Rune Shield
        [InlineData(PlayerClass.Mage, 0, 1, 20, 2, "zone")]                   // Burning Ground
        [InlineData(PlayerClass.Berserker, 0, -1, 1, 0, "damage")]           // Crushing Blow
        [InlineData(PlayerClass.Berserker, 0, 0, 10, 1, "SE_CDV_Ferro")]      // Iron Skin
        [InlineData(PlayerClass.Berserker, 1, 1, 10, 1, "moved")]             // Charge
        [InlineData(PlayerClass.Necromancer, 0, -1, 1, 0, "damage")]         // Ooze Bomb
        [InlineData(PlayerClass.Necromancer, 1, -1, 1, 0, "heal")]           // Life Drain
        [InlineData(PlayerClass.Necromancer, 2, 0, 10, 1, "SE_CDV_Ossa")]     // Bone Armor
        [InlineData(PlayerClass.Necromancer, 0, 0, 60, 6, "zone")]            // Pandemic
        [InlineData(PlayerClass.Einherjar, 0, -1, 1, 0, "damage")]           // Thunderbolt
        [InlineData(PlayerClass.Einherjar, 2, 0, 40, 4, "heal")]              // Valhalla's Grace
        [InlineData(PlayerClass.Einherjar, 0, 1, 20, 2, "zone")]              // Thunderstorm
        [InlineData(PlayerClass.Guardian, 0, -1, 1, 0, "damage")]            // Shield Bash
        [InlineData(PlayerClass.Guardian, 0, 0, 10, 1, "taunt")]              // Challenge
        [InlineData(PlayerClass.Guardian, 0, 0, 20, 2, "dome")]               // Shield Wall
        [InlineData(PlayerClass.Guardian, 2, 0, 20, 2, "heal")]               // Lay on Hands
        [InlineData(PlayerClass.Druid, 2, 1, 20, 2, "damage")]                // Grasping Roots
        [InlineData(PlayerClass.Druid, 1, 0, 10, 1, "SE_CDV_Corsa")]          // Wind's Grace
        [InlineData(PlayerClass.Druid, 2, 0, 10, 1, "zone")]                  // Healing Bloom
        [InlineData(PlayerClass.Ranger, 0, -1, 1, 0, "damage")]              // Marked Shot
        [InlineData(PlayerClass.Ranger, 2, -1, 1, 0, "damage", 12f)]         // Snare Trap, set 12 m ahead
        [InlineData(PlayerClass.Ranger, 0, 1, 20, 2, "SE_CDV_RangerPavise")]  // Pavise
        [InlineData(PlayerClass.Ranger, 1, 0, 10, 1, "moved")]                // Quickstep
        public void EachClassKitSpellDoesWhatItSays(PlayerClass cls, int branch, int sub, int level, int index, string effect, float ahead = 5f)
        {
            EquipmentRestrictionMode rule = ClassiPlugin.EquipmentRestrictions.Value;
            // Restrictions are off, so a kit spell can be cast with nothing in hand.
            ClassiPlugin.EquipmentRestrictions.Value = EquipmentRestrictionMode.Off;
            try
            {
                Become(cls, branch, sub, level, null);
                // Three trolls stand at x = -1, 0 and 1, all at z = ahead.
                Character[] foes = Enumerable.Range(-1, 3).Select(x => Spawn("Troll", new Vector3(x, 0f, ahead))).ToArray();
                foreach (Character foe in foes) foe.GetComponent<MonsterAI>().m_aggravatable = false;
                // Half health leaves room to show a heal, and healed requires a gain of more than
                // 5 points.
                _player.SetHealth(_player.GetMaxHealth() / 2f);
                float health = _player.GetHealth();
                SpellDef spell = Abilities.GetSpells(_player)[index];
                Abilities.CastSpell(_player, index);
                // The wait covers the spell's cast time plus 2 s, so its effect has time to land.
                Boot.Seconds(spell.CastTime + 2f);
                Assert.True(Abilities.GetCooldownRemaining(spell.RawName) > 0f, spell.RawName + " was not cast");
                bool damaged = foes.Any(f => f.GetHealth() < f.GetMaxHealth()), healed = _player.GetHealth() > health + 5f;
                SanctuaryZone zone = Object.FindObjectOfType<SanctuaryZone>();
                RuneDome dome = Object.FindObjectOfType<RuneDome>();
                switch (effect)
                {
                    case "damage": Assert.True(damaged); break;
                    case "heal": Assert.True(healed); break;
                    // A zone in the heal style must have healed the player, and any other style
                    // must have damaged a troll.
                    case "zone": Assert.NotNull(zone); Assert.True(zone.Style == SanctuaryZone.StyleHeal ? healed : damaged); break;
                    case "dome": Assert.NotNull(dome); Assert.True(_player.GetSEMan().HaveStatusEffect(dome.ShieldEffectName)); break;
                    case "taunt": Assert.All(foes, f => Assert.Same(_player, f.GetComponent<MonsterAI>().m_targetCreature)); break;
                    // Become put the player at the origin, so being more than 1 m from it shows
                    // the spell moved them.
                    case "moved": Assert.True(_player.transform.position.magnitude > 1f); break;
                    default: Assert.True(_player.GetSEMan().HaveStatusEffect(effect)); break;
                }
            }
            finally { ClassiPlugin.EquipmentRestrictions.Value = rule; }
        }

        /// <summary>
        /// Columns: difficulty, boss key set (or none), level, whether progression scaling is on,
        /// and the expected Dmg and Heal for a base of 10, plus MinionPower. Each is compared to 3
        /// decimals.
        /// </summary>
        [Theory]
        [InlineData(ModDifficulty.Ragnarok, null, 0, true, 2.75f, 2.75f, 0.15f)]
        [InlineData(ModDifficulty.Ragnarok, "defeated_bonemass", 70, true, 14f, 9.5f, 0.49f)]
        [InlineData(ModDifficulty.Midgard, null, 35, true, 7.75f, 7.75f, 0.27125f)]
        [InlineData(ModDifficulty.Saga, "defeated_fader", 70, true, 100f, 37.5f, 3f)]
        [InlineData(ModDifficulty.Jotunheim, "defeated_fader", 10, false, 12.75f, 9.375f, 0.75f)]
        public void PowerScalesWithBossesLevelAndDifficulty(ModDifficulty difficulty, string boss, int level, bool scaling, float damage, float heal, float minions)
        {
            ModDifficulty keptDifficulty = ClassiPlugin.Difficulty.Value;
            bool keptScaling = ClassiPlugin.ProgressionScaling.Value;
            ClassiPlugin.Difficulty.Value = difficulty;
            ClassiPlugin.ProgressionScaling.Value = scaling;
            // The key is set before the wait below, so the next read of defeated bosses sees it.
            if (boss != null) ZoneSystem.instance.SetGlobalKey(boss);
            try
            {
                // the bosses defeated are read again at most once a second
                Boot.Seconds(1.1f);
                Assert.Equal(damage, Progression.Dmg(10f, level), 3);
                Assert.Equal(heal, Progression.Heal(10f, level), 3);
                Assert.Equal(minions, Progression.MinionPower(level), 3);
            }
            finally
            {
                ClassiPlugin.Difficulty.Value = keptDifficulty;
                ClassiPlugin.ProgressionScaling.Value = keptScaling;
                if (boss != null) ZoneSystem.instance.RemoveGlobalKey(boss);
                // Waiting again after the key is removed lets the next read drop it before the
                // next test.
                Boot.Seconds(1.1f);
            }
        }

        [Fact]
        public void APartyMembersFxHealBuffDomeZoneAndTauntReachThisPlayer()
        {
            Become(PlayerClass.Guardian, 0, -1, 1, null);
            ZRoutedRpc rpc = ZRoutedRpc.instance;
            Player member = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), new Vector3(3f, 0f, 0f), Quaternion.identity).GetComponent<Player>();
            const long memberPeer = 4242;
            Vector3 here = _player.transform.position;
            Character foe = Spawn("Greydwarf", new Vector3(-20f, 0f, -20f));
            _player.SetHealth(_player.GetMaxHealth() / 2f);
            float health = _player.GetHealth();

            // A heal from the local peer id leaves health unchanged, while the same heal from
            // another peer adds its 30 points.
            rpc.Receive(World.LocalPeerId, "CDV_Heal", here, 5f, 30f);
            Assert.Equal(health, _player.GetHealth());
            rpc.Receive(memberPeer, "CDV_Heal", here, 5f, 30f);
            Assert.Equal(health + 30f, _player.GetHealth(), 3);
            // Particle systems are counted before and after, so one CDV_Fx message must add
            // exactly one burst.
            int bursts = Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None).Length;
            rpc.Receive(memberPeer, "CDV_Fx", Pkg("vfx_odin_despawn", here, 1f, 5f));
            Assert.Equal(bursts + 1, Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None).Length);
            rpc.Receive(memberPeer, "CDV_Buff", Pkg(here, 5f, "SE_CDV_Blessing", 7f));
            Assert.Equal(7f, _player.GetSEMan().GetStatusEffect("SE_CDV_Blessing".GetStableHashCode()).m_ttl);
            rpc.Receive(memberPeer, "CDV_Dome", Pkg(here, 6f, 10f, 1));
            rpc.Receive(memberPeer, "CDV_Ground", Pkg(here, 6f, 10f, 4f, SanctuaryZone.StyleHeal));
            // The foe stands about 28 m away. The taunt names the member by its ZDO id and is sent
            // at the foe's position, so the foe should then target the member.
            rpc.Receive(memberPeer, "CDV_Taunt", member.m_nview.GetZDO().m_uid, foe.transform.position, 3f);
            Boot.Seconds(1.5f);
            Assert.True(_player.GetSEMan().HaveStatusEffect("SE_CDV_Muro"));
            Assert.Equal(6f, Object.FindObjectOfType<SanctuaryZone>().Radius);
            // At least 34 points means the 30 from CDV_Heal plus at least 4 more gained during the
            // 1.5 s wait.
            Assert.True(_player.GetHealth() >= health + 34f);
            Assert.Same(member, foe.GetComponent<MonsterAI>().m_targetCreature);
            Object.Destroy(member.gameObject);
        }

        [Fact]
        public void AKillingExecuteWithFinisherKeepsItsCooldownRefunded()
        {
            Become(PlayerClass.Berserker, 1, 1, 20, "AxeIron");
            // The talent string is written straight into the tree key, so the finisher is active
            // without spending points.
            _player.m_customData[TreeV2.Key] = "ra_finisher:1";
            Character foe = Spawn("Greydwarf", new Vector3(0f, 0f, 2f));
            // With 1 health left, Execute in slot 2 kills the Greydwarf 2 m ahead, which the test
            // expects to trigger the refund.
            foe.SetHealth(1f);
            Abilities.CastSpell(_player, 2);
            Assert.True(foe.IsDead());
            Assert.Equal("Execute: killing blow - cooldown refunded!", LastMessage);
            Assert.Equal(0f, Abilities.GetCooldownRemaining("Execute"));
        }
    }
}
