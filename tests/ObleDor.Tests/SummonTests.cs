/*
 * Tests necromancer summons in the shared booted game. Become resets the player to a clean class
 * state, equips a staff and fills Eitr. Spells are then cast with Shift and a number key. Summoned
 * creatures are found by name prefix and read through their ZDO fields cdv_minion, cdv_owner,
 * cdv_minion_dmg, cdv_army and cdv_army_born. The tests cover a skeleton's taming and stats, a
 * missing prefab, the timed army, reclaiming minions found in the world, dismissing, damage
 * scaling, blows from the owner, drops and removal on class change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ObleDor.Tests
{
    [Collection("Plug-in")]
    public sealed class SummonTests : PluginTest
    {
        readonly Player _player = Boot.Instance.Player;

        /// <summary>Takes up a class at a level, branch and calling (-1: none), wielding a staff of its school with a full Eitr pool.</summary>
        void Become(PlayerClass cls, int branch, int sub, int xp, string staff)
        {
            // Custom data and cooldowns are cleared while the class is None. XP is then added
            // before SetSubSpec, since a calling is refused below level 10, as
            // CallingOpensAtLevelTen shows.
            ClassGUI.Close();
            ClassSystem.SetClass(_player, PlayerClass.None);
            _player.m_customData.Clear();
            Abilities.ClearCooldowns();
            ClassSystem.SetClass(_player, cls);
            ClassSystem.AddXp(_player, xp);
            BranchSystem.SetBranch(_player, branch);
            if (sub >= 0) BranchSystem.SetSubSpec(_player, sub);
            Inventory inv = _player.GetInventory();
            string name = ObjectDB.instance.GetItemPrefab(staff).GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
            // The staff is matched by its shared display name, not its prefab name, and is added
            // only when none is held, so repeated calls do not pile up staffs; the first match is
            // equipped.
            if (inv.CountItems(name) == 0) inv.AddItem(ObjectDB.instance.GetItemPrefab(staff), 1);
            _player.EquipItem(inv.GetAllItems().First(i => i.m_shared.m_name == name));
            // The food is eaten so that FillEitr can take the Eitr cap from the food value.
            _player.EatFood(ObjectDB.instance.GetItemPrefab("QueensJam").GetComponent<ItemDrop>().m_itemData);
            FillEitr();
        }

        void FillEitr()
        {
            // The third out value of GetTotalFoodValue becomes the maximum Eitr, and the pool is
            // then topped up to that maximum.
            _player.GetTotalFoodValue(out _, out _, out float food);
            _player.SetMaxEitr(food, false);
            _player.AddEitr(_player.GetMaxEitr());
        }

        void Cast(KeyCode key) => Boot.Press(KeyCode.LeftShift, key);

        /// <summary>
        /// Matches by name prefix, so Unity clones named like Skeleton_Friendly(Clone) are counted,
        /// as is any other character whose name starts the same way.
        /// </summary>
        static List<Character> Named(string prefab) => Character.GetAllCharacters().Where(c => c.name.StartsWith(prefab)).ToList();

        static Character Spawn(string prefab, Vector3 at) => UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.identity).GetComponent<Character>();

        static ZDO Zdo(Character c) => c.GetComponent<ZNetView>().GetZDO();

        /// <summary>
        /// The hit carries only blunt damage and an attacker, so tests can compare the same blow
        /// coming from different attackers.
        /// </summary>
        static HitData Blow(Character attacker, float blunt)
        {
            HitData hit = new HitData();
            hit.m_damage.m_blunt = blunt;
            hit.SetAttacker(attacker);
            return hit;
        }

        [Fact]
        public void SummonSkeletonKeyRaisesATamedFollowerMarkedAsTheCastersMinion()
        {
            Become(PlayerClass.Necromancer, 2, -1, 0, "StaffShield");
            Assert.Equal("Summon Skeleton", Abilities.GetSpells(_player)[0].Name);
            Cast(KeyCode.Alpha1);
            Character skeleton = Assert.Single(Named("Skeleton_Friendly"));
            Assert.True(skeleton.IsTamed());
            Assert.Equal(Character.Faction.Players, skeleton.GetFaction());
            Assert.Same(_player.gameObject, skeleton.GetComponent<MonsterAI>().GetFollowTarget());
            ZDO zdo = Zdo(skeleton);
            // cdv_owner holds the caster's player ID. cdv_minion_dmg holds MinionPower for the
            // caster's level, and max health is 40 times that power, so a power of 1.5 gives 60.
            Assert.Equal(1, zdo.GetInt("cdv_minion"));
            Assert.Equal(_player.GetPlayerID(), zdo.GetLong("cdv_owner"));
            float power = Progression.MinionPower(ClassSystem.GetLevel(_player));
            Assert.Equal(power, zdo.GetFloat("cdv_minion_dmg"), 4);
            Assert.Equal(40f * power, skeleton.GetMaxHealth(), 3);
        }

        [Fact]
        public void SummonWithoutItsCreaturePrefabFailsWithAMessage()
        {
            Become(PlayerClass.Necromancer, 2, -1, 0, "StaffShield");
            ZNetScene scene = ZNetScene.instance;
            // Clearing the scene instance makes the prefab lookup fail; the finally restores it
            // even if the cast throws, so later tests still have a scene.
            ZNetScene.instance = null;
            try { Cast(KeyCode.Alpha1); }
            finally { ZNetScene.instance = scene; }
            Assert.Empty(Named("Skeleton_Friendly"));
            Assert.Equal("[Center] The summon fails... (prefab not found)", Boot.Instance.Messages.Last());
        }

        [Fact]
        public void ArmyOfTheDeadRisesMarkedAndCrumblesWhenItsTimeIsUp()
        {
            // 13000 XP with calling 0 puts Army of the Dead in the fifth roster slot, which Alpha5
            // casts.
            Become(PlayerClass.Necromancer, 2, 0, 13000, "StaffShield");
            Assert.Equal("Army of the Dead", Abilities.GetSpells(_player)[4].Name);
            Cast(KeyCode.Alpha5);
            Boot.Seconds(5f);
            List<Character> army = Named("Skeleton_Friendly");
            Assert.Equal(4, army.Count);
            Assert.All(army, s => Assert.Equal(1, Zdo(s).GetInt("cdv_army")));
            Assert.All(army, s => Assert.True(Zdo(s).GetLong("cdv_army_born") > 0));
            // This brackets the lifetime. After 5 + ArmyLifetime - 7 seconds, two seconds remain
            // and all four skeletons are still there. After 8 more seconds, six seconds have
            // passed since the end and none are left.
            Boot.Seconds(Abilities.ArmyLifetime - 7f);
            Assert.Equal(4, Named("Skeleton_Friendly").Count);
            Boot.Seconds(8f);
            Assert.Empty(Named("Skeleton_Friendly"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MinionsFoundInTheWorldAreTakenBackAndSentAtEnemiesOnlyWhenTheyAreOurs(bool ours)
        {
            Become(PlayerClass.Necromancer, 2, -1, 0, "StaffShield");
            Vector3 here = _player.transform.position;
            Character skeleton = Spawn("Skeleton_Friendly", here + new Vector3(3f, 0f, 0f));
            skeleton.SetTamed(true);
            Zdo(skeleton).Set("cdv_minion", 1);
            // The foreign owner is our ID plus one, so ownership is the only difference between
            // the two cases.
            Zdo(skeleton).Set("cdv_owner", ours ? _player.GetPlayerID() : _player.GetPlayerID() + 1);
            Character greydwarf = Spawn("Greydwarf", here + new Vector3(15f, 0f, 0f));
            Boot.Seconds(1.2f);
            MonsterAI ai = skeleton.GetComponent<MonsterAI>();
            // After 1.2 seconds an owned minion must follow the player and target the greydwarf 15
            // units away; another owner's minion must get neither.
            Assert.Equal(ours ? _player.gameObject : null, ai.GetFollowTarget());
            Assert.Equal(ours ? greydwarf : null, ai.m_targetCreature);
        }

        [Fact]
        public void DismissKeySendsAwayThePermanentSummonsAndSparesTheArmy()
        {
            // The army is cast first, then Eitr is refilled for the single summon, giving four
            // army skeletons plus one permanent one.
            Become(PlayerClass.Necromancer, 2, 0, 13000, "StaffShield");
            Cast(KeyCode.Alpha5);
            Boot.Seconds(5f);
            FillEitr();
            Cast(KeyCode.Alpha1);
            Assert.Equal(5, Named("Skeleton_Friendly").Count);
            // U removes only the permanent skeleton and keeps all four army members; a second
            // press, with none left, gives the empty message.
            Boot.Press(KeyCode.U);
            Assert.Equal("[Center] Dismissed 1 permanent summon.", Boot.Instance.Messages.Last());
            Assert.Equal(4, Named("Skeleton_Friendly").Count(s => Zdo(s).GetInt("cdv_army") == 1));
            Assert.Equal(4, Named("Skeleton_Friendly").Count);
            Boot.Press(KeyCode.U);
            Assert.Equal("[Center] You have no permanent summons to dismiss.", Boot.Instance.Messages.Last());
        }

        [Fact]
        public void MinionHitsScaleByTheirPowerAndByTheBonePactWhileItLasts()
        {
            Become(PlayerClass.Necromancer, 2, 1, 13000, "StaffShield");
            Assert.Equal("Bone Pact", Abilities.GetSpells(_player)[4].Name);
            Cast(KeyCode.Alpha1);
            Character skeleton = Assert.Single(Named("Skeleton_Friendly"));
            float power = Zdo(skeleton).GetFloat("cdv_minion_dmg");
            // The troll is placed 40 units away with m_aggravatable off, and TakenFrom measures
            // the health it loses to one 100-blunt hit.
            Character troll = Spawn("Troll", _player.transform.position + new Vector3(0f, 0f, 40f));
            troll.GetComponent<MonsterAI>().m_aggravatable = false;
            float TakenFrom(Character attacker) { float before = troll.GetHealth(); troll.Damage(Blow(attacker, 100f)); return before - troll.GetHealth(); }
            // Expected damage is 100 times the stored power, and Bone Pact multiplies it by 1.2.
            // With a power of 1.5, a hit of 150 becomes 180, then returns to 150 after 16 seconds.
            Assert.Equal(100f * power, TakenFrom(skeleton), 2);
            Cast(KeyCode.Alpha5);
            Assert.Equal(100f * power * 1.2f, TakenFrom(skeleton), 2);
            Boot.Seconds(16f);
            Assert.Equal(100f * power, TakenFrom(skeleton), 2);
        }

        [Fact]
        public void ThePlayersBlowsOnTheirOwnMinionDoNothing()
        {
            Become(PlayerClass.Necromancer, 2, -1, 0, "StaffShield");
            Cast(KeyCode.Alpha1);
            Character skeleton = Assert.Single(Named("Skeleton_Friendly"));
            float health = skeleton.GetHealth();
            // A 5-blunt blow from the owner must leave health unchanged, while the same blow from
            // a greydwarf must lower it, so the result depends on the attacker.
            skeleton.Damage(Blow(_player, 5f));
            Assert.Equal(health, skeleton.GetHealth());
            Character greydwarf = Spawn("Greydwarf", _player.transform.position + new Vector3(0f, 0f, 6f));
            skeleton.Damage(Blow(greydwarf, 5f));
            Assert.True(skeleton.GetHealth() < health);
        }

        [Theory]
        [InlineData("cdv_minion", 0)]
        [InlineData(ClassTrialSystem.EchoMarker, 0)]
        [InlineData("unmarked", 1)]
        public void MinionsAndTrialEchoesDropNothing(string mark, int drops)
        {
            Character greydwarf = Spawn("Greydwarf", _player.transform.position + new Vector3(0f, 0f, 6f));
            CharacterDrop loot = greydwarf.GetComponent<CharacterDrop>();
            loot.m_drops.Add(new CharacterDrop.Drop { m_prefab = ObjectDB.instance.GetItemPrefab("GreydwarfEye") });
            // Each case adds one GreydwarfEye entry and sets one ZDO integer. A minion or
            // trial-echo mark must empty the drop list, while an unrelated key must give exactly
            // one drop.
            Zdo(greydwarf).Set(mark, 1);
            Assert.Equal(drops, loot.GenerateDropList().Count);
        }

        [Fact]
        public void ChangingClassDespawnsTheSummonsButNotATamedWolf()
        {
            Become(PlayerClass.Necromancer, 2, -1, 0, "StaffShield");
            Cast(KeyCode.Alpha1);
            Character wolf = Spawn("Wolf", _player.transform.position + new Vector3(0f, 0f, 6f));
            wolf.SetTamed(true);
            // After switching to Mage and letting one frame pass, the skeleton must be gone while
            // the tamed wolf stays, so taming alone is not what marks a creature for removal.
            ClassSystem.SetClass(_player, PlayerClass.Mage);
            Boot.Frames(1);
            Assert.Empty(Named("Skeleton_Friendly"));
            Assert.Single(Named("Wolf"));
        }
    }
}
