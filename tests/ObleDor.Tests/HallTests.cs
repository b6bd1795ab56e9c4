/*
 * Exercises the training hall and the Ascension trial end to end on the shared test player. It
 * covers entering from the class window, refusals while unsafe, echo waves, kill reports from
 * other peers, failures, death and logout inside a hall, and the rescue of a player stranded in
 * one. Ready runs before each scenario and usually again at its end: it logs out of any running
 * hall or trial, destroys every non-player character, and resets the Mage's level, branch,
 * calling, position and hall-related custom data, so no test leaks state into the next. Assertions
 * read the last message the Boot host collected and compare the player's position with Home, the
 * point Ready places them at and the place a hall returns them to.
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
    public class HallTests : PluginTest
    {
        readonly Player _player = Boot.Instance.Player;
        static readonly Vector3 Home = new Vector3(4f, 0f, -3f);

        /// <summary>
        /// Every non-player character the filter accepts. Null entries are skipped before the
        /// filter runs.
        /// </summary>
        static List<Character> Creatures(System.Func<Character, bool> which) => Character.GetAllCharacters().Where(c => c != null && !c.IsPlayer() && which(c)).ToList();
        /// <summary>
        /// The newest collected message. Last throws if nothing was recorded, so call it only after
        /// an action that reports.
        /// </summary>
        static string LastMessage() => Boot.Instance.Messages.Last();
        /// <summary>Long waits in half-second frames, so the 900 s limit runs in moments.</summary>
        static void Coarse(float seconds) { for (float t = 0f; t < seconds; t += 0.5f) EngineLoop.Frame(0.5f); }

        /// <summary>
        /// Lands plain damage on the target. The attacker is optional; the dead and defeat cases
        /// pass none.
        /// </summary>
        static void Hit(Character target, float damage, Character attacker = null)
        {
            HitData hit = new HitData();
            hit.m_damage.m_damage = damage;
            hit.SetAttacker(attacker);
            target.Damage(hit);
        }

        /// <summary>A Mage of the given level standing at Home, with no hall, creatures or hall keys left from another test.</summary>
        void Ready(int level = 1)
        {
            ClassGUI.Close();
            // Logging out is how a running hall or trial is ended here.
            if (TrainingHall.IsActive || ClassTrialSystem.IsActive) Game.instance.Logout();
            foreach (Character c in Creatures(_ => true)) Object.Destroy(c.gameObject);
            ClassSystem.SetClass(_player, PlayerClass.Mage);
            // Removes the hall return anchor, the temple spot and the ascension mark, so a hall or
            // finished Ascension from a previous test can't affect this one.
            foreach (string key in new[] { "cdv_hall_return", "cdv_temple_spot", "cdv_ascension" }) _player.m_customData.Remove(key);
            // XP is set to exactly the threshold for the level. Ready(70) starts the Mage at level
            // 70; Ready(69) leaves it one level short of Ascension.
            _player.m_customData["cdv_xp"] = ClassSystem.XpThreshold(level).ToString();
            BranchSystem.ClearChoices(_player);
            BranchSystem.SetBranch(_player, 0);
            BranchSystem.SetSubSpec(_player, 0);
            _player.transform.position = Home;
            // Resets the highest recorded airborne altitude together with the move to Home.
            _player.m_maxAirAltitude = 0f;
            _player.SetHealth(_player.GetMaxHealth());
            Abilities.ClearCooldowns();
            // Three seconds of frames let the reset take effect before the test acts.
            Boot.Seconds(3f);
        }

        [Fact]
        public void TrainingHallFromTheCodexLendsTheWholeCallingAndChangesNothing()
        {
            Ready();
            // A real 500 s Meteor cooldown is set before entering. The end of the test checks that
            // the hall gave it back untouched.
            Abilities.RestoreCooldowns(new Dictionary<string, float> { { "Meteor", Time.time + 500f } });
            ClassGUI.Open();
            // The codex path picks Fire, then Pyromancer, which becomes the calling the hall
            // lends.
            Click("Open class codex");
            Click("Fire");
            Click("Pyromancer");
            Click("Train this calling");
            Assert.True(TrainingHall.IsActive);
            Assert.False(ClassGUI.IsOpen);
            Boot.Seconds(3f);
            Vector3 center = TrainingHall.TrainingCenter(_player);
            // After the move, the player must be within 2 m of this player's hall center.
            Assert.True(Vector3.Distance(_player.transform.position, center) < 2f);
            Assert.Contains("the full path of the Mage / Fire / Pyromancer is yours to cast", LastMessage());

            // The hall must hold three greydwarf dummies in the AnimalsVeg faction with their
            // MonsterAI disabled.
            List<Character> dummies = Creatures(TrainingHall.IsDummy);
            Assert.Equal(3, dummies.Count);
            Assert.All(dummies, d => Assert.Equal("$enemy_greydwarf", d.m_name));
            Assert.All(dummies, d => Assert.Equal(Character.Faction.AnimalsVeg, d.GetFaction()));
            Assert.All(dummies, d => Assert.False(d.GetComponent<MonsterAI>().enabled));

            // The highest spell of the calling is castable at level 1, with no catalyst and no Eitr.
            SpellDef[] roster = Abilities.GetSpells(_player);
            // The last castable slot is the smaller of roster length and key count, minus one. For
            // example, 8 spells and 6 keys give index 5, which is pressed as Shift+6.
            int last = Mathf.Min(roster.Length, ClassiPlugin.SpellKeys.Length) - 1;
            Assert.True(roster[last].UnlockLevel > 1);
            // Eitr is drained to zero, so a successful cast shows the hall doesn't require it.
            _player.UseEitr(_player.GetEitr());
            Boot.Press(KeyCode.LeftShift, KeyCode.Alpha1 + last);
            // Waits out the spell's cast time plus half a second before checking the cooldown the
            // cast starts.
            Boot.Seconds(roster[last].CastTime + 0.5f);
            Assert.True(Abilities.GetCooldownRemaining(roster[last].RawName) > 0f);

            // Dummies are topped up, and even a slain one gives no XP.
            int xp = ClassSystem.GetXp(_player);
            // One dummy takes 50000 damage and another 200000. After 1.5 s the first must be back
            // at 100000 health, and the XP total must not have moved.
            Hit(dummies[0], 50000f, _player);
            Hit(dummies[1], 200000f, _player);
            Boot.Seconds(1.5f);
            Assert.Equal(100000f, dummies[0].GetHealth());
            Assert.Equal(xp, ClassSystem.GetXp(_player));

            // T reopens the class window inside the hall. Picking Flame Summoner there switches to
            // calling index 1 and clears the lent cooldown.
            Boot.Press(KeyCode.T);
            Assert.True(ClassGUI.IsOpen);
            Click("Flame Summoner");
            Assert.Equal(1, TrainingHall.CurrentSub);
            Assert.Contains("Now training as Mage / Fire / Flame Summoner.", LastMessage());
            Assert.Equal(0f, Abilities.GetCooldownRemaining(roster[last].RawName));

            // Leaving must put the player back at Home and restore the real Meteor cooldown. It
            // must also remove the dummies, the instance object and the return anchor.
            Click("Leave training hall");
            Assert.False(TrainingHall.IsActive);
            Boot.Seconds(3f);
            Assert.True(Vector3.Distance(_player.transform.position, Home) < 0.1f);
            Assert.Equal("[Center] Training complete. Nothing was changed.", LastMessage());
            Assert.True(Abilities.GetCooldownRemaining("Meteor") > 400f);
            Assert.Empty(Creatures(TrainingHall.IsDummy));
            Assert.Null(GameObject.Find("cdv_class_trial_instance"));
            Assert.False(_player.m_customData.ContainsKey("cdv_hall_return"));
        }

        /// <summary>
        /// Each row sets up one unsafe state and gives the refusal text expected for it.
        /// </summary>
        [Theory]
        [InlineData("dead", "You cannot train right now")]
        [InlineData("inside", "You are already in the training hall")]
        [InlineData("trial", "An Ascension is already active")]
        [InlineData("flying", "Land before entering the training hall")]
        [InlineData("raid", "Not while the gods send a raid")]
        [InlineData("hostile", "Enemies are too close: clear the area around the Temple first")]
        public void TrainingHallIsRefusedWhileUnsafe(string state, string reason)
        {
            Ready(70);
            Player who = _player;
            // For "dead", a second player is spawned and killed so the shared player stays alive.
            // That player's refusal appears in its own Messages list.
            if (state == "dead")
            {
                who = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), Home, Quaternion.identity).GetComponent<Player>();
                Hit(who, 1000f);
            }
            // For "inside", the hall is entered first, so the TryStart under test meets an active
            // hall.
            if (state == "inside") TrainingHall.TryStart(_player, PlayerClass.Mage, 0, 0);
            if (state == "trial") ClassTrialSystem.TryStart(_player);
            if (state == "flying")
            {
                // "Flying" is reached through Raven form, which needs a Druid.
                ClassSystem.SetClass(_player, PlayerClass.Druid);
                ShapeshiftSystem.EnterForm(_player, WildForm.Raven);
            }
            // An active random event makes the raid check fail.
            if (state == "raid") RandEventSystem.instance.m_active = new RandomEvent { m_name = "army_eikthyr" };
            // A Draugr 26 m from Home sets off the nearby-enemies refusal.
            if (state == "hostile") Object.Instantiate(ZNetScene.instance.GetPrefab("Draugr"), Home + new Vector3(26f, 0f, 0f), Quaternion.identity);
            Boot.Frames(1);
            Vector3 at = who.transform.position;
            bool wasActive = TrainingHall.IsActive;

            // Calling 1 is requested, so the last assertion can show that a refused start didn't
            // switch the calling.
            Assert.False(TrainingHall.TryStart(who, PlayerClass.Mage, 0, 1));
            // The shared player's text comes from Boot's message list. The spawned player's text
            // is read from its own Messages, with the same "[Center] " prefix added.
            Assert.Equal("[Center] " + reason, who == _player ? LastMessage() : "[Center] " + who.Messages.Last().text);
            Assert.Equal(at, who.transform.position);
            Assert.Equal(wasActive, TrainingHall.IsActive);
            Assert.NotEqual(1, TrainingHall.CurrentSub);

            // Cleanup runs for every row. The killed player's tombstones and the map pins are
            // removed too, so later death checks count only their own.
            RandEventSystem.instance.m_active = null;
            ShapeshiftSystem.ExitForm(_player, true);
            if (who != _player)
            {
                Object.Destroy(who.gameObject);
                foreach (TombStone grave in Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None)) Object.Destroy(grave.gameObject);
                Minimap.instance.m_pins.Clear();
            }
            Ready();
        }

        [Fact]
        public void AscensionFromTheTempleRunsTenWavesOfEchoesAndUnlocksTheLevel70Abilities()
        {
            Ready(70);
            // The first spell that unlocks at level 70 or above. It must stay locked until the
            // Ascension is won.
            SpellDef ultimate = Abilities.GetSpells(_player).First(s => s.UnlockLevel >= 70);
            Assert.False(Abilities.IsUnlocked(_player, ultimate));
            ClassGUI.Open();
            Click("Begin Ascension");
            Assert.True(ClassTrialSystem.IsActive);
            Assert.False(ClassGUI.IsOpen);

            Vector3 center = ClassTrialSystem.InstanceCenter(_player);
            int waves = 0;
            // Runs up to 120 one-second rounds and stops early when the trial ends. Each round
            // counts a wave if echoes are present and checks each echo's owner, level, pursuit
            // component and distance from the arena center. It then kills them, heals the player
            // and waits.
            for (int i = 0; i < 120 && ClassTrialSystem.IsActive; i++)
            {
                List<Character> echoes = Creatures(ClassTrialSystem.IsTrialEcho);
                if (echoes.Count > 0) waves++;
                foreach (Character echo in echoes)
                {
                    ZDO zdo = echo.GetComponent<ZNetView>().GetZDO();
                    Assert.Equal(_player.GetPlayerID(), zdo.GetLong("cdv_trial_owner"));
                    Assert.Equal(70, zdo.GetInt("cdv_trial_level"));
                    Assert.NotNull(echo.GetComponent<ClassTrialEchoPursuit>());
                    Assert.True(Vector3.Distance(echo.transform.position, center) < 15f);
                    Hit(echo, 1e7f, _player);
                }
                // A full heal each round keeps the echoes from ending the trial by defeat.
                _player.Heal(_player.GetMaxHealth());
                Boot.Seconds(1f);
            }
            // Exactly ten rounds must have seen echoes, and the final wave's announcement must
            // have been posted.
            Assert.Equal(10, waves);
            Assert.Contains(Boot.Instance.Messages, m => m.Contains("Ascension 10/10 - The Godslayer's Reckoning: defeat 3 echoes"));
            Assert.Equal("1", _player.m_customData["cdv_ascension"]);
            Assert.True(Abilities.IsUnlocked(_player, ultimate));

            // 13 seconds give the trial time to send the player home after completion.
            Boot.Seconds(13f);
            Assert.True(Vector3.Distance(_player.transform.position, Home) < 0.1f);
            Assert.Contains("Ascension complete!", LastMessage());
            Assert.Null(GameObject.Find("cdv_class_trial_instance"));
        }

        [Theory]
        [InlineData("not yet 70", "Reach class level 70 first")]
        [InlineData("ascended", "Your class has already ascended")]
        [InlineData("training", "Leave the training hall first")]
        [InlineData("running", "An Ascension is already active")]
        public void AscensionIsRefused(string state, string reason)
        {
            // Only the "not yet 70" row uses level 69, one short of the requirement.
            Ready(state == "not yet 70" ? 69 : 70);
            if (state == "ascended") _player.m_customData["cdv_ascension"] = "1";
            if (state == "training") TrainingHall.TryStart(_player, PlayerClass.Mage, 0, 0);
            if (state == "running") ClassTrialSystem.TryStart(_player);
            Boot.Frames(1);
            Vector3 at = _player.transform.position;

            Assert.False(ClassTrialSystem.TryStart(_player));
            Assert.Equal("[Center] " + reason, LastMessage());
            Assert.Equal(at, _player.transform.position);
            // Only in the "running" row does the earlier trial stay active; a refused start must
            // not stop it.
            Assert.Equal(state == "running", ClassTrialSystem.IsActive);
            Ready();
        }

        /// <summary>Starts an Ascension and runs it until its first wave of echoes is out.</summary>
        List<Character> AscensionAtFirstWave()
        {
            // Level 70 with no ascension mark, so TryStart must succeed.
            Ready(70);
            Assert.True(ClassTrialSystem.TryStart(_player));
            // After ten seconds the first wave must be out with exactly 4 echoes.
            Boot.Seconds(10f);
            List<Character> echoes = Creatures(ClassTrialSystem.IsTrialEcho);
            Assert.Equal(4, echoes.Count);
            return echoes;
        }

        /// <summary>
        /// Rows vary the reported owner, level and distance. Only owner 7001 at level 70 with no
        /// offset counts, so the test expects 7001 to be this player's ID.
        /// </summary>
        [Theory]
        [InlineData(7001L, 70, 0f, 1)]
        [InlineData(7002L, 70, 0f, 0)]
        [InlineData(7001L, 69, 0f, 0)]
        [InlineData(7001L, 70, 80f, 0)]
        public void EchoKillsReportedByAnotherPeerCountOnlyForThisTrial(long owner, int level, float away, int counted)
        {
            AscensionAtFirstWave();
            ZPackage pkg = new ZPackage();
            pkg.Write(owner);
            pkg.Write(level);
            // The report's position is the arena center moved along x, by 80 m in the last row.
            pkg.Write(ClassTrialSystem.InstanceCenter(_player) + new Vector3(away, 0f, 0f));
            // The package is delivered as if sent by peer 7100.
            ZRoutedRpc.instance.Receive(7100L, "CDV_TrialKill", pkg);
            // The HUD must show the first wave with the counted kills out of 4, e.g. "WAVE 1/10
            // 1/4" when the report counted.
            Assert.Contains($"WAVE 1/10  {counted}/4", ClassTrialSystem.ActiveHudText(_player));
            Ready();
        }

        [Theory]
        [InlineData("defeat", "You fell before the echoes. The gods return you whole - nothing was lost. Ascension can be attempted again.")]
        [InlineData("stray", "You strayed too far from the Ascension arena. Ascension can be attempted again.")]
        [InlineData("time", "The Ascension expired. Ascension can be attempted again.")]
        public void AFailedAscensionBringsThePlayerHome(string how, string message)
        {
            // Echo AI is switched off, so only the chosen failure ends the trial.
            foreach (Character echo in AscensionAtFirstWave()) echo.GetComponent<MonsterAI>().enabled = false;
            // A 10000 hit must leave the player at 1 health instead of dead.
            if (how == "defeat") Hit(_player, 10000f);
            // Moving 60 m along x takes the player out of the arena.
            if (how == "stray") _player.transform.position += new Vector3(60f, 0f, 0f);
            if (how == "defeat") Assert.Equal(1f, _player.GetHealth());
            // The 900 s expiry runs in coarse half-second frames. The other two failures only need
            // one second.
            if (how == "time") Coarse(900f); else Boot.Seconds(1f);
            Assert.False(ClassTrialSystem.IsActive);
            Boot.Seconds(3f);
            Assert.True(Vector3.Distance(_player.transform.position, Home) < 0.1f);
            Assert.False(_player.IsDead());
            if (how == "defeat") Assert.Equal(_player.GetMaxHealth(), _player.GetHealth());
            Assert.Equal("[Center] " + message, LastMessage());
            // A failed Ascension must not set the ascension mark.
            Assert.False(_player.m_customData.ContainsKey("cdv_ascension"));
            Assert.Empty(Creatures(ClassTrialSystem.IsTrialEcho));
        }

        [Fact]
        public void InAHallDeathIsADefeatAndLogoutPutsThePlayerHomeBeforeTheSave()
        {
            Ready();
            Assert.True(TrainingHall.TryStart(_player, PlayerClass.Mage, 0, 0));
            Boot.Seconds(3f);
            Vector3 inHall = _player.transform.position;
            // A tombstone, a death pin and the profile's death point are placed at the hall
            // position, as a death there would leave them.
            GameObject grave = Object.Instantiate(ZNetScene.instance.GetPrefab("Player_tombstone"), inHall + Vector3.right, Quaternion.identity);
            Minimap.PinData pin = Minimap.instance.AddPin(inHall, Minimap.PinType.Death, "$hud_mapday 1", true, false);
            PlayerProfile profile = Game.instance.GetPlayerProfile();
            profile.SetDeathPoint(inHall);

            Hit(_player, 10000f);
            Assert.False(_player.IsDead());
            Assert.Equal(1f, _player.GetHealth());

            // Should the game's death still run, it is cancelled and what a death left there goes home.
            int graves = Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None).Length;
            // OnDeath is non-public, so it is called through reflection to run the game's death
            // path directly. Health must then be a quarter of max, e.g. 25 out of 100.
            typeof(Player).GetMethod("OnDeath", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_player, null);
            Assert.Equal(graves, Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None).Length);
            Assert.Equal(_player.GetMaxHealth() * 0.25f, _player.GetHealth());
            Assert.Equal(Home, grave.transform.position);
            Assert.Equal(Home, pin.m_pos);
            Assert.Equal(Home, profile.GetDeathPoint());

            // Logout must end the hall and record Home as the profile's saved position, with the
            // return anchor gone.
            Game.instance.Logout();
            Boot.Frames(1);
            Assert.False(TrainingHall.IsActive);
            Assert.Equal(Home, profile.SavedPosition);
            Assert.False(_player.m_customData.ContainsKey("cdv_hall_return"));
            Assert.Empty(Creatures(TrainingHall.IsDummy));
            Object.Destroy(grave);
            Minimap.instance.m_pins.Remove(pin);
        }

        /// <summary>
        /// Each row sets one home. The temple row also stores an anchor starting with 99, which
        /// must be passed over. With nothing set, the player must land at (0, 40, 0).
        /// </summary>
        [Theory]
        [InlineData("anchor", 12f, 0f, 7f)]
        [InlineData("temple", -20f, 0f, 3f)]
        [InlineData("spawn", 30f, 0f, -9f)]
        [InlineData("start temple", 5f, 0f, 45f)]
        [InlineData("nothing", 0f, 40f, 0f)]
        public void AStrandedPlayerIsPulledBackToTheFirstHomeThereIs(string home, float x, float y, float z)
        {
            Ready();
            Game game = Game.instance;
            ZoneSystem zones = ZoneSystem.instance;
            // A new object carrying Game and ZoneSystem acts as a fresh world. The previous
            // Game.instance and ZoneSystem.instance are kept above and assigned back at the end.
            GameObject world = new GameObject("fresh_world", typeof(Game), typeof(ZoneSystem));
            // A stored point has the form "1;x;y;z", e.g. "1;12;0;7" for the anchor row.
            string point = "1;" + x + ";" + y + ";" + z;
            if (home == "anchor") _player.m_customData["cdv_hall_return"] = point;
            if (home == "temple")
            {
                _player.m_customData["cdv_hall_return"] = "99;1;2;3";
                _player.m_customData["cdv_temple_spot"] = point;
            }
            if (home == "spawn") Game.instance.GetPlayerProfile().SetCustomSpawnPoint(new Vector3(x, y, z));
            if (home == "start temple") ZoneSystem.instance.SetLocation("StartTemple", new Vector3(x, y, z));

            // Places the player 30 m from the hall center with no hall running. The loop then
            // waits up to 40 frames, stopping once the height is 3000 or below.
            _player.transform.position = TrainingHall.TrainingCenter(_player) + new Vector3(30f, 0f, 0f);
            for (int i = 0; i < 40 && _player.transform.position.y > 3000f; i++) Boot.Frames(1);
            // The player must end within 1 m of the row's home, with the rescue message shown and
            // the anchor removed.
            Assert.True(Vector3.Distance(_player.transform.position, new Vector3(x, y, z)) < 1f);
            Assert.Equal("[Center] The gods pulled you out of an unfinished hall.", LastMessage());
            Assert.False(_player.m_customData.ContainsKey("cdv_hall_return"));

            Object.Destroy(world);
            Game.instance = game;
            ZoneSystem.instance = zones;
            Ready();
        }
    }
}
