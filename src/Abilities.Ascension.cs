/*
 * Holds the data and routines for class ascension: a table of ascendant paths per class, mappings
 * from an element to effect names, and a level-70 ultimate spell for each class.
 * BuildAscendantPaths fills a dictionary through AddAscendant, using AscendantKey to build the
 * class, branch and sub-branch key. CreateAscensionUltimate builds a SpellDef once per class and
 * caches it in AscensionUltimates. Its CastAction starts AscensionUltimateRoutine, which runs
 * seven pulses. In each pulse the routine takes an element from AscensionElement, calls
 * AscendantDamage, plays PlayAscendantFx, spawns a ring and applies the class's pulse benefit.
 * AscensionBasePower feeds both the damage and the description text, so the number shown to the
 * player follows the same formula.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObleDor
{
    public static partial class Abilities
    {
        /// <summary>
        /// Plays the burst visuals for one element at a point. The scale passed in is forwarded
        /// unchanged to every TryPlayAtScaled call, next to a fixed 8f and two effect names. The
        /// ultimate routine passes radius / 7 with a floor of 1.
        /// </summary>
        private static void PlayAscendantFx(AscendantElement element, Vector3 center, float scale)
        {
            // Holy has no case here, so it falls through to the default branch together with any
            // other element value.
            switch (element)
            {
                case AscendantElement.Fire:
                    // Fire, Lightning, Earth, Wild, Nature and the default branch also make a
                    // separate unscaled TryPlayAt call at the same point. Frost, Blood, Pierce,
                    // Poison, Spirit and Bone make only the scaled call.
                    Effects.TryPlayAtScaled(center, scale, 8f, "fx_fader_meteor_hit", "vfx_goblin_meteor_hit");
                    Effects.TryPlayAt(center, "sfx_fader_meteor_start", "sfx_imp_fireball_launch");
                    break;
                case AscendantElement.Frost:
                    Effects.TryPlayAtScaled(center, scale, 8f, "fx_fenring_icenova", "fx_iceshard_hit");
                    break;
                case AscendantElement.Lightning:
                    Effects.TryPlayAtScaled(center, scale, 8f, "vfx_lightningstaff_fire", "fx_eikthyr_stomp");
                    Effects.TryPlayAt(center, "sfx_thunder");
                    break;
                case AscendantElement.Earth:
                    Effects.TryPlayAtScaled(center, scale, 8f, "vfx_gdking_stomp", "fx_fader_meteor_hit");
                    Effects.TryPlayAt(center, "sfx_gdking_stomp");
                    break;
                case AscendantElement.Blood:
                    Effects.TryPlayAtScaled(center, scale, 8f, "vfx_blood_hit", "vfx_HitSparks");
                    break;
                case AscendantElement.Pierce:
                    Effects.TryPlayAtScaled(center, scale, 8f, "vfx_spear_hit", "vfx_HitSparks");
                    break;
                case AscendantElement.Poison:
                    Effects.TryPlayAtScaled(center, scale, 8f, "vfx_blob_attack", "vfx_blobdeath");
                    break;
                case AscendantElement.Spirit:
                    Effects.TryPlayAtScaled(center, scale, 8f, "fx_charred_summoned_death", "vfx_odin_despawn");
                    break;
                case AscendantElement.Bone:
                    Effects.TryPlayAtScaled(center, scale, 8f, "fx_summon_skeleton_spawn", "vfx_skeleton_hit");
                    break;
                case AscendantElement.Wild:
                    Effects.TryPlayAtScaled(center, scale, 8f, "vfx_blood_hit", "vfx_clubhit");
                    Effects.TryPlayAt(center, "sfx_wolf_howl");
                    break;
                case AscendantElement.Nature:
                    Effects.TryPlayAtScaled(center, scale, 8f, "vfx_gdking_rootspawn", "vfx_bush_destroyed");
                    Effects.TryPlayAt(center, "sfx_offering");
                    break;
                // Reached by Holy and by any element not listed above.
                default:
                    Effects.TryPlayAtScaled(center, scale, 8f, "fx_eikthyr_stomp", "vfx_Potion_health_medium");
                    Effects.TryPlayAt(center, "sfx_offering");
                    break;
            }
        }

        /// <summary>
        /// Returns a new one-element array of effect names on every call, so a caller can change
        /// the array without affecting other callers.
        /// </summary>
        private static string[] AscendantHitFx(AscendantElement element)
        {
            switch (element)
            {
                case AscendantElement.Fire: return new[] { "vfx_HitSparks" };
                case AscendantElement.Frost: return new[] { "fx_iceshard_hit" };
                case AscendantElement.Lightning: return new[] { "vfx_lightningstaff_fire" };
                case AscendantElement.Earth: return new[] { "vfx_gdking_stomp" };
                // Blood and Wild share the same name. Spirit and Holy have no case and get the
                // default entry.
                case AscendantElement.Blood:
                case AscendantElement.Wild: return new[] { "vfx_blood_hit" };
                case AscendantElement.Pierce: return new[] { "vfx_spear_hit" };
                case AscendantElement.Poison: return new[] { "vfx_blob_attack" };
                case AscendantElement.Nature: return new[] { "vfx_bush_destroyed" };
                case AscendantElement.Bone: return new[] { "vfx_skeleton_hit" };
                // Spirit, Holy and any element without a case end up here.
                default: return new[] { "fx_charred_summoned_death" };
            }
        }

        /// <summary>
        /// Maps an element to a status-effect name. Several elements share one name: Lightning,
        /// Pierce and Spirit share one, Earth and Bone share one, and Poison and Nature share one.
        /// </summary>
        private static string AscendantWardEffect(AscendantElement element)
        {
            switch (element)
            {
                case AscendantElement.Frost: return "SE_CDV_Scudo";
                case AscendantElement.Lightning:
                case AscendantElement.Pierce:
                case AscendantElement.Spirit: return "SE_CDV_Aegis";
                case AscendantElement.Earth:
                case AscendantElement.Bone: return "SE_CDV_Baluardo";
                case AscendantElement.Blood: return "SE_CDV_Furia";
                case AscendantElement.Wild: return "SE_CDV_Caccia";
                case AscendantElement.Poison:
                case AscendantElement.Nature: return "SE_CDV_Corteccia";
                // Fire and Holy have no case and both take this name.
                default: return "SE_CDV_Inno";
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call, with one entry for every class and every branch
        /// from 0 to 2 crossed with every sub-branch from 0 to 1. That gives six entries per class
        /// and 42 for the seven classes listed. Each entry pairs an Omen tier with a Mythic tier.
        /// Each tier has its own name, flavor text, icon item and mode, and both tiers share one
        /// element.
        /// </summary>
        private static Dictionary<string, AscendantPath> BuildAscendantPaths()
        {
            var paths = new Dictionary<string, AscendantPath>();
            // The argument order is: class, branch, sub, element, then the Omen name, flavor, icon
            // and mode, then the Mythic name, flavor, icon and mode. Swapping two string arguments
            // compiles without error but shows the wrong text.
            AddAscendant(paths, PlayerClass.Mage, 0, 0, AscendantElement.Fire,
                "Solar Brand", "Brand the battlefield with a newborn sun", "SurtlingCore", AscendantMode.Burst,
                "Phoenix Descent", "A phoenix circles down in expanding waves of flame", "TrophySurtling", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Mage, 0, 1, AscendantElement.Fire,
                "Cinder Gate", "Open a burning gate that feeds your fiery servants", "Coal", AscendantMode.Companion,
                "Forgeheart Colossus", "The divine forge awakens beneath your legion", "TrophyGoblinBrute", AscendantMode.Companion);
            AddAscendant(paths, PlayerClass.Mage, 1, 0, AscendantElement.Frost,
                "Icebound Comet", "Call down a comet wrapped in ancient winter", "Crystal", AscendantMode.Burst,
                "Crown of Boreas", "Boreas answers with an ever-growing crown of frost", "TrophyDragonQueen", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Mage, 1, 1, AscendantElement.Frost,
                "Mirror of Rime", "Raise a mirrored ward that heals and freezes", "StaffShield", AscendantMode.Ward,
                "Citadel of Ice", "Conjure a pulsing citadel of living ice", "TrophySGolem", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Mage, 2, 0, AscendantElement.Lightning,
                "Thunder God's Mark", "Mark the earth for a divine lightning strike", "Thunderstone", AscendantMode.Burst,
                "Ninefold Tempest", "Nine echoes of the heavens roll across the battlefield", "TrophyEikthyr", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Mage, 2, 1, AscendantElement.Lightning,
                "Stormstep Echo", "Your passage leaves a violent echo of lightning", "Wisp", AscendantMode.Burst,
                "Living Constellation", "A constellation of roaming thunder awakens around you", "Thunderstone", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Berserker, 0, 0, AscendantElement.Earth,
                "Avalanche Charge", "Release the weight of an avalanche in one impact", "Stone", AscendantMode.Burst,
                "Worldbreaker", "Each heartbeat cracks a wider ring through the world", "SledgeDemolisher", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Berserker, 0, 1, AscendantElement.Earth,
                "Tectonic Rift", "Tear open a fault that erupts beneath your prey", "SledgeIron", AscendantMode.Field,
                "Heart of the Mountain", "The mountain beats through you in crushing waves", "TrophySGolem", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Berserker, 1, 0, AscendantElement.Blood,
                "Crimson Cyclone", "A crimson arc harvests every foe around you", "AxeBlackMetal", AscendantMode.Drain,
                "Red Harvest", "Repeated circles of steel return stolen life", "Bloodbag", AscendantMode.Drain);
            AddAscendant(paths, PlayerClass.Berserker, 1, 1, AscendantElement.Blood,
                "Predator's Brand", "Brand wounded prey for immediate execution", "KnifeBlackMetal", AscendantMode.Burst,
                "Feast of Blades", "The hunt becomes an expanding feast of steel", "TrophyFenring", AscendantMode.Drain);
            AddAscendant(paths, PlayerClass.Berserker, 2, 0, AscendantElement.Pierce,
                "Gungnir's Wake", "A spectral spear tears a wake through the enemy line", "SpearChitin", AscendantMode.Burst,
                "Spear of Midnight", "Midnight spears answer in widening volleys", "TrophyUlv", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Berserker, 2, 1, AscendantElement.Wild,
                "Packrunner's Trail", "The spectral pack tears through your chosen ground", "TrophyWolf", AscendantMode.Burst,
                "Fenrir Unbound", "Fenrir's shadow hunts in relentless circles", "TrophyFenring", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Necromancer, 0, 0, AscendantElement.Poison,
                "Virulent Garden", "A garden of corruption flowers beneath your enemies", "Guck", AscendantMode.Field,
                "Black Plague", "The oldest sickness returns in pulsing waves", "TrophyBonemass", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Necromancer, 0, 1, AscendantElement.Poison,
                "Rotting Star", "Condense every blight into one rotting star", "Ooze", AscendantMode.Burst,
                "Worldblight", "The land itself exhales a world-ending disease", "TrophyAbomination", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Necromancer, 1, 0, AscendantElement.Spirit,
                "Soul Lantern", "A lantern of stolen souls burns and restores you", "TrophyWraith", AscendantMode.Drain,
                "Reaper's Eclipse", "An eclipse strips life from everything it touches", "TrophyDraugrElite", AscendantMode.Drain);
            AddAscendant(paths, PlayerClass.Necromancer, 1, 1, AscendantElement.Spirit,
                "Dirge of Glass", "A crystalline scream shatters body and spirit", "Crystal", AscendantMode.Burst,
                "Choir of the Damned", "The dead sing in an expanding spectral choir", "TrophyWraith", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Necromancer, 2, 0, AscendantElement.Bone,
                "Ossuary Gate", "Open an ossuary that mends servants and crushes foes", "BoneFragments", AscendantMode.Companion,
                "Throne of Bones", "A throne of the dead empowers your whole army", "TrophySkeletonPoison", AscendantMode.Companion);
            AddAscendant(paths, PlayerClass.Necromancer, 2, 1, AscendantElement.Bone,
                "Gravebound Oath", "Bind your servants and yourself in a graveward", "TrophySkeleton", AscendantMode.Ward,
                "Death March", "Every pulse drives the gravebound host forward", "TrophyDraugr", AscendantMode.Companion);
            AddAscendant(paths, PlayerClass.Druid, 0, 0, AscendantElement.Wild,
                "Moonclaw", "A crescent claw of moonlight rends the hunting ground", "TrophyWolf", AscendantMode.Drain,
                "Hunt Under Red Moon", "The red moon answers every beat of the hunt", "TrophyFenring", AscendantMode.Drain);
            AddAscendant(paths, PlayerClass.Druid, 0, 1, AscendantElement.Earth,
                "Earthen Rampart", "Rise like a bear and break the earth around you", "TrophyBear", AscendantMode.Ward,
                "Ursa Major", "The great bear constellation descends in crushing rings", "TrophySGolem", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Druid, 1, 0, AscendantElement.Nature,
                "Verse of Valor", "A living verse heals allies and lashes enemies", "TankardOdin", AscendantMode.Ward,
                "Song of the World Tree", "Yggdrasil's song rolls outward through every living soul", "YggdrasilWood", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Druid, 1, 1, AscendantElement.Wild,
                "Primal Convergence", "Call every companion into one primal heartbeat", "TrophyWolf", AscendantMode.Companion,
                "Wildheart Stampede", "The unseen wild stampedes through widening circles", "TrophyLox", AscendantMode.Companion);
            // Holy is used in paths but has no case in PlayAscendantFx, AscendantHitFx or
            // AscendantWardEffect, so it always takes the default branch in each of them.
            AddAscendant(paths, PlayerClass.Druid, 2, 0, AscendantElement.Holy,
                "Seed of Renewal", "Plant a radiant seed that restores the wounded", "Dandelion", AscendantMode.Ward,
                "Dawn Bloom", "A flower of dawn opens again with every pulse", "MeadHealthMedium", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Druid, 2, 1, AscendantElement.Nature,
                "Thorn Labyrinth", "A labyrinth of roots closes around your enemies", "Root", AscendantMode.Field,
                "Yggdrasil's Dream", "The World Tree dreams through healing and thorns", "YggdrasilWood", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Einherjar, 0, 0, AscendantElement.Lightning,
                "Mjolnir's Echo", "The echo of Mjolnir lands where you decree", "SledgeStagbreaker", AscendantMode.Burst,
                "Heaven's Anvil", "The heavens hammer the battlefield in repeated rings", "TrophyEikthyr", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Einherjar, 0, 1, AscendantElement.Lightning,
                "Storm Banner", "Plant an unseen banner of thunder and protection", "Thunderstone", AscendantMode.Ward,
                "Bifrost Tempest", "The Bifrost fractures into a many-colored storm", "TrophyDragonQueen", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Einherjar, 1, 0, AscendantElement.Pierce,
                "Runic Javelin", "A giant rune-spear erupts from the chosen ground", "SpearChitin", AscendantMode.Burst,
                "Rain of Gungnir", "Gungnir's reflections fall in measured waves", "TrophyUlv", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Einherjar, 1, 1, AscendantElement.Holy,
                "Winged Lunge", "Radiant wings carry a spear through the enemy line", "Feathers", AscendantMode.Burst,
                "Chooser of the Slain", "Each pulse judges who may rise to Valhalla", "TrophyValkyrie", AscendantMode.Drain);
            AddAscendant(paths, PlayerClass.Einherjar, 2, 0, AscendantElement.Holy,
                "Shieldmaiden's Call", "Call a shield-circle from beyond the veil", "ShieldSilver", AscendantMode.Ward,
                "Hall of Heroes", "The hall opens and renews every worthy ally", "TankardOdin", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Einherjar, 2, 1, AscendantElement.Spirit,
                "Soul Standard", "Raise a spectral standard among the fallen", "TrophyWraith", AscendantMode.Companion,
                "Einherjar Ascendant", "The honored dead march through the battlefield again", "TrophyDraugrElite", AscendantMode.Companion);
            AddAscendant(paths, PlayerClass.Guardian, 0, 0, AscendantElement.Earth,
                "Bastion's Roar", "Your shield speaks with the voice of a fortress", "ShieldIronTower", AscendantMode.Ward,
                "Unfallen Wall", "An unfallen wall pulses outward from your stance", "ShieldSerpentscale", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Guardian, 0, 1, AscendantElement.Nature,
                "Mirror Shield", "Reflect the battlefield through a shield of thorns", "ShieldSerpentscale", AscendantMode.Ward,
                "Thousand Thorns", "Every blow awakens another widening crown of thorns", "TrophyAbomination", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Guardian, 1, 0, AscendantElement.Earth,
                "Faultbreaker", "Drive a crushing fault beneath the enemy line", "SledgeIron", AscendantMode.Burst,
                "Continental Divide", "The world parts in a sequence of colossal impacts", "SledgeDemolisher", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Guardian, 1, 1, AscendantElement.Blood,
                "Banner of Ruin", "Raise a war-banner that drinks the enemy's courage", "TankardOdin", AscendantMode.Drain,
                "March of Conquest", "Each pulse advances the line of conquest", "TrophyGoblinBrute", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Guardian, 2, 0, AscendantElement.Holy,
                "Sacred Chain", "Bind allies together beneath a sacred ward", "Chain", AscendantMode.Ward,
                "Aegis of Dawn", "Dawn rises repeatedly behind your shield", "ShieldSilver", AscendantMode.Ward);
            AddAscendant(paths, PlayerClass.Guardian, 2, 1, AscendantElement.Holy,
                "Sunlance", "A spear of condensed daylight judges the wicked", "StaffLightning", AscendantMode.Burst,
                "Day of Judgement", "Judgement arrives in seven expanding dawns", "TrophyValkyrie", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Ranger, 0, 0, AscendantElement.Pierce,
                "Northwind Arrow", "A silent arrow rides the north wind beyond mortal range", "ArrowSilver", AscendantMode.Burst,
                "The Last Horizon", "Every horizon narrows into a single perfect shot", "BowSpineSnap", AscendantMode.Burst);
            AddAscendant(paths, PlayerClass.Ranger, 0, 1, AscendantElement.Pierce,
                "Runebreaker Bolt", "A runed quarrel sunders armor and the ground beneath it", "BoltCarapace", AscendantMode.Burst,
                "Siege of the Gods", "An unseen battery answers with waves of impossible bolts", "CrossbowRipper", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Ranger, 1, 0, AscendantElement.Wild,
                "Gale Passage", "The wild wind opens a path through every hunting line", "Feathers", AscendantMode.Burst,
                "Path Beyond Sight", "You become the trail and strike from every step", "TrophyHare", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Ranger, 1, 1, AscendantElement.Pierce,
                "Constellation Volley", "A hunter's constellation looses its first rain of stars", "ArrowCarapace", AscendantMode.Field,
                "Night Without Stars", "The sky disappears behind an endless black rain", "TrophyGjall", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Ranger, 2, 0, AscendantElement.Poison,
                "Worldroot Snare", "Ancient roots close around everything that enters the ground", "Root", AscendantMode.Field,
                "Huntmaster's Labyrinth", "Every escape awakens another trap beneath the prey", "TrophyAbomination", AscendantMode.Field);
            AddAscendant(paths, PlayerClass.Ranger, 2, 1, AscendantElement.Wild,
                "Skybond", "Hunter and raptor strike within the same heartbeat", "TrophyHatchling", AscendantMode.Companion,
                "Crown of Talons", "The sovereign raptor circles in widening storms", "TrophySeeker", AscendantMode.Companion);
            // The dictionary is returned without the keys being checked. A missing class or branch
            // simply has no entry for AscendantKey to find.
            return paths;
        }

        /// <summary>
        /// Writes one path into the dictionary under the key built from class, branch and sub. The
        /// indexer assignment replaces an earlier entry with the same key instead of throwing, so a
        /// repeated AddAscendant call keeps only the last definition.
        /// </summary>
        private static void AddAscendant(Dictionary<string, AscendantPath> paths, PlayerClass cls, int branch, int sub,
            AscendantElement element,
            string omenName, string omenFlavor, string omenIcon, AscendantMode omenMode,
            string mythicName, string mythicFlavor, string mythicIcon, AscendantMode mythicMode)
        {
            // The key passes through AscendantKey, so lookups must use that same helper with the
            // same three values to find this entry.
            paths[AscendantKey(cls, branch, sub)] = new AscendantPath
            {
                OmenName = omenName,
                OmenFlavor = omenFlavor,
                OmenIcon = omenIcon,
                OmenMode = omenMode,
                MythicName = mythicName,
                MythicFlavor = mythicFlavor,
                MythicIcon = mythicIcon,
                MythicMode = mythicMode,
                Element = element
            };
        }

        /// <summary>
        /// Builds the dictionary key from the class's numeric enum value, the branch and the
        /// sub-branch, joined by colons. For example, a class whose enum value is 2, with branch 1
        /// and sub 0, gives "2:1:0".
        /// </summary>
        private static string AscendantKey(PlayerClass cls, int branch, int sub)
        {
            // The cast to int keeps keys tied to the enum's numeric values. Reordering PlayerClass
            // members would change the keys, but since both building and lookup go through this
            // method they stay consistent within one run.
            return ((int)cls) + ":" + branch + ":" + sub;
        }

        /// <summary>
        /// Returns the ascension ultimate for a class. It is built on the first request and taken
        /// from the AscensionUltimates cache on every later one, so all callers share one SpellDef
        /// instance per class.
        /// </summary>
        private static SpellDef CreateAscensionUltimate(PlayerClass cls)
        {
            SpellDef cached;
            // On a cache hit the switch below is skipped, so the name, cost and icon values are
            // those set when the spell was first created.
            if (AscensionUltimates.TryGetValue(cls, out cached))
                return cached;

            // These values are the shared defaults. Every class unlocks at level 70 with a
            // 180-second cooldown. CastTime stays at 2.5 unless a case below replaces it.
            var def = new SpellDef
            {
                UnlockLevel = 70,
                Cooldown = 180f,
                CastTime = 2.5f
            };

            // The final cast times are: Berserker, Ranger and Guardian 1.5, Einherjar 2, and Mage,
            // Necromancer and Druid keep the default 2.5. Stamina cost is 90 for Ranger and
            // Guardian and 100 for the rest.
            switch (cls)
            {
                case PlayerClass.Mage:
                    def.Name = Loc.T("spell.ultimate.Mage.name", "Convergence of the Nine Realms");
                    def.StaminaCost = 100f;
                    def.IconItem = "StaffLightning";
                    break;
                case PlayerClass.Berserker:
                    def.Name = Loc.T("spell.ultimate.Berserker.name", "Ragnarök Incarnate");
                    def.StaminaCost = 100f;
                    def.IconItem = "SledgeDemolisher";
                    def.CastTime = 1.5f;
                    break;
                case PlayerClass.Necromancer:
                    def.Name = Loc.T("spell.ultimate.Necromancer.name", "Sovereign of the Veil");
                    def.StaminaCost = 100f;
                    def.IconItem = "TrophyWraith";
                    break;
                case PlayerClass.Einherjar:
                    def.Name = Loc.T("spell.ultimate.Einherjar.name", "Valhalla Descends");
                    def.StaminaCost = 100f;
                    def.IconItem = "TrophyValkyrie";
                    def.CastTime = 2f;
                    break;
                case PlayerClass.Ranger:
                    def.Name = Loc.T("spell.ultimate.Ranger.name", "The Eternal Hunt");
                    def.StaminaCost = 90f;
                    def.IconItem = "TrophyGjall";
                    def.CastTime = 1.5f;
                    break;
                case PlayerClass.Guardian:
                    def.Name = Loc.T("spell.ultimate.Guardian.name", "Aegis of Creation");
                    def.StaminaCost = 90f;
                    def.IconItem = "ShieldCarapaceBuckler";
                    def.CastTime = 1.5f;
                    break;
                // Covers Druid and any class value without its own case, so those values get the
                // Druid name and icon.
                default:
                    def.Name = Loc.T("spell.ultimate.Druid.name", "Yggdrasil Awakens");
                    def.StaminaCost = 100f;
                    def.IconItem = "YggdrasilWood";
                    break;
            }

            // The description is built lazily from the level at the time of the call, so the power
            // figure shown grows with level, while cls is captured from this call.
            def.Describe = level => AscensionUltimateDescription(cls, level);
            // The cast runs as a coroutine hosted on the plugin instance, so the seven timed
            // pulses continue across frames after this lambda returns.
            def.CastAction = (player, level) => ClassiPlugin.Instance.StartCoroutine(AscensionUltimateRoutine(player, level, cls));
            // The definition is stored before it is returned, so a second call for the same class
            // returns this same object.
            AscensionUltimates[cls] = def;
            return def;
        }

        /// <summary>
        /// Builds the tooltip text using the same base power as the damage in
        /// AscensionUltimateRoutine, passed through Progression.Dmg. The result is rounded and
        /// floored at 1, so the text never shows 0 even when the scaled value rounds down.
        /// </summary>
        private static string AscensionUltimateDescription(PlayerClass cls, int level)
        {
            int basePower = Mathf.Max(1, Mathf.RoundToInt(Progression.Dmg(AscensionBasePower(cls), level)));
            // Every text describes seven pulses, which matches the loop count in
            // AscensionUltimateRoutine. Changing one of them without the other makes the tooltip
            // and the behavior disagree.
            switch (cls)
            {
                case PlayerClass.Mage:
                    return Loc.F("spell.ultimate.Mage.desc", "Merge fire, frost and lightning into seven expanding cataclysms ({0} power per pulse)", basePower);
                case PlayerClass.Berserker:
                    return Loc.F("spell.ultimate.Berserker.desc", "Become Ragnarök and shatter the battlefield seven times ({0} power per pulse)", basePower);
                case PlayerClass.Necromancer:
                    return Loc.F("spell.ultimate.Necromancer.desc", "Open the Veil in seven soul-draining eclipses ({0} power per pulse, restores life and minions)", basePower);
                case PlayerClass.Einherjar:
                    return Loc.F("spell.ultimate.Einherjar.desc", "Bring Valhalla to earth in seven waves of thunder and divine steel ({0} power per pulse)", basePower);
                case PlayerClass.Ranger:
                    return Loc.F("spell.ultimate.Ranger.desc", "Unleash a sevenfold spectral hunt across an expanding kill zone ({0} power per pulse)", basePower);
                case PlayerClass.Guardian:
                    return Loc.F("spell.ultimate.Guardian.desc", "Raise the first shield in seven radiant waves ({0} power per pulse, heals and wards allies)", basePower);
                // Druid and any other class value get the Druid text, matching the default branch
                // in CreateAscensionUltimate.
                default:
                    return Loc.F("spell.ultimate.Druid.desc", "Awaken Yggdrasil in seven rings of roots and renewal ({0} power per pulse, heals allies)", basePower);
            }
        }

        /// <summary>
        /// Runs the ultimate as seven pulses centered on the player's current position, with a wait
        /// of 0.58 seconds after each one, about 4.06 seconds in all. It ends with a larger white
        /// closing ring if the player is still alive.
        /// </summary>
        private static System.Collections.IEnumerator AscensionUltimateRoutine(Player player, int level, PlayerClass cls)
        {
            // This is the only null check before the opening animation and buff, which read the
            // player's transform.
            if (player == null) yield break;
            Effects.TryCastAnimation(player, "gpower", "staff_summon", "battleaxe_attack");
            // The opening buff is applied once, before the first pulse. Only four classes get one.
            ApplyAscensionOpeningBuff(player, cls);
            // The loop runs with pulse values 0 through 6. The pulse index drives the radius, the
            // element rotation and the even-pulse benefits.
            for (int pulse = 0; pulse < 7; pulse++)
            {
                // Checked at the start of every pulse, because the player can be destroyed or die
                // during the wait. The routine then stops with no closing ring.
                if (player == null || player.IsDead()) yield break;
                // The center is read again on each pulse, so the pulses follow the player as they
                // move instead of staying where the cast began.
                Vector3 center = player.transform.position;
                // The radius grows linearly from 7 at pulse 0 to 7 + 6 * 1.05 = 13.3 at pulse 6.
                float radius = 7f + pulse * 1.05f;
                // The element rotates through three elements for the class. For Mage, the pulses 0
                // to 6 give Fire, Frost, Lightning, Fire, Frost, Lightning, Fire, so the first
                // element appears three times.
                AscendantElement element = AscensionElement(cls, pulse);
                // The returned hit count is kept for the class benefit below, where the
                // Necromancer's heal scales with it.
                int hits = AscendantDamage(player, level, element, center, radius, AscensionBasePower(cls));
                // The visual scale is the radius divided by the base radius 7, with a floor of 1.
                // Pulse 0 gives 1 and pulse 6 gives 13.3 / 7 = 1.9.
                PlayAscendantFx(element, center, Mathf.Max(1f, radius / 7f));
                // The ring is raised 0.16 units above the center, and its color depends on the
                // class rather than on the pulse's element.
                SpawnAscensionRing(center + Vector3.up * 0.16f, AscensionColor(cls), radius);
                // Runs after the damage, so the benefit can use this pulse's hit count.
                ApplyAscensionPulseBenefit(player, level, cls, pulse, hits, center, radius);
                // A fixed delay between pulses. It is not scaled by level or class.
                yield return new WaitForSeconds(0.58f);
            }
            // The closing burst is skipped if the player died or was removed during the last wait.
            if (player != null && !player.IsDead())
            {
                Vector3 center = player.transform.position;
                // Uses a fixed scale of 2.1 and three effect names, independent of the class and
                // of the last pulse's element.
                Effects.TryPlayAtScaled(center, 2.1f, 8f, "vfx_odin_despawn", "fx_eikthyr_stomp", "vfx_gdking_rootspawn");
                SpawnAscensionRing(center + Vector3.up * 0.2f, Color.white, 15f);
            }
        }

        /// <summary>
        /// Gives an 18f-valued buff at the start of the ultimate to Berserker, Einherjar, Guardian
        /// and Druid. Any other class leaves the effect null and returns without doing anything.
        /// </summary>
        private static void ApplyAscensionOpeningBuff(Player player, PlayerClass cls)
        {
            // Starting from null makes the early return below cover every class that has no case
            // in the switch.
            string effect = null;
            switch (cls)
            {
                case PlayerClass.Berserker: effect = "SE_CDV_Furia"; break;
                case PlayerClass.Einherjar: effect = "SE_CDV_Aegis"; break;
                case PlayerClass.Guardian: effect = "SE_CDV_Baluardo"; break;
                case PlayerClass.Druid: effect = "SE_CDV_Corteccia"; break;
            }
            // The player is non-null here, because AscensionUltimateRoutine checks this before
            // calling.
            if (string.IsNullOrEmpty(effect)) return;
            Vector3 center = player.transform.position;
            // The same center, 10f, effect and 18f arguments go both to the broadcast and to the
            // local-player call.
            Network.BroadcastBuff(center, 10f, effect, 18f);
            Network.BuffLocalPlayer(center, 10f, effect, 18f);
        }

        /// <summary>
        /// Applies the class-specific extra for one pulse. Only Necromancer, Guardian and Druid
        /// have one; every other class does nothing here.
        /// </summary>
        private static void ApplyAscensionPulseBenefit(Player player, int level, PlayerClass cls, int pulse, int hits, Vector3 center, float radius)
        {
            switch (cls)
            {
                case PlayerClass.Necromancer:
                    // The heal is Progression.Heal(3.5, level) multiplied by the number of hits,
                    // so a pulse that hits nothing heals nothing, and each additional hit adds one
                    // more share.
                    if (hits > 0) player.Heal(Progression.Heal(3.5f, level) * hits, true);
                    // Even pulses are 0, 2, 4 and 6, so minions are mended four times during the
                    // seven pulses.
                    if (pulse % 2 == 0) MendOwnedMinions(player, 0.15f);
                    break;
                case PlayerClass.Guardian:
                    // The ward is centered on the pulse and uses the pulse's growing radius, so
                    // later wards reach farther. It fires on the four even pulses.
                    if (pulse % 2 == 0) ApplyAscendantWard(player, level, AscendantElement.Holy, center, radius, 8f, 8f);
                    break;
                case PlayerClass.Druid:
                    // This is the same pattern as the Guardian's ward, but with Nature and 9f as
                    // the first extra value in place of 8f.
                    if (pulse % 2 == 0) ApplyAscendantWard(player, level, AscendantElement.Nature, center, radius, 9f, 8f);
                    break;
            }
        }

        /// <summary>
        /// The base power per pulse is used both by AscendantDamage in the routine and, through
        /// Progression.Dmg, by the tooltip. Changing a value here changes both together.
        /// </summary>
        private static float AscensionBasePower(PlayerClass cls)
        {
            switch (cls)
            {
                case PlayerClass.Berserker: return 24f;
                case PlayerClass.Ranger: return 22f;
                case PlayerClass.Mage:
                case PlayerClass.Einherjar: return 21f;
                case PlayerClass.Necromancer: return 18f;
                case PlayerClass.Druid: return 17f;
                case PlayerClass.Guardian: return 16f;
                // Any class value without its own case lands here.
                default: return 18f;
            }
        }

        /// <summary>
        /// Picks the element for a pulse by indexing a three-element array with pulse % 3, so every
        /// class cycles through its three elements. A new array is allocated on each call.
        /// </summary>
        private static AscendantElement AscensionElement(PlayerClass cls, int pulse)
        {
            switch (cls)
            {
                case PlayerClass.Mage:
                    // A negative pulse would give a negative index and throw an exception. The
                    // routine only passes values from 0 to 6.
                    return new[] { AscendantElement.Fire, AscendantElement.Frost, AscendantElement.Lightning }[pulse % 3];
                case PlayerClass.Berserker:
                    return new[] { AscendantElement.Earth, AscendantElement.Blood, AscendantElement.Wild }[pulse % 3];
                case PlayerClass.Necromancer:
                    return new[] { AscendantElement.Spirit, AscendantElement.Bone, AscendantElement.Poison }[pulse % 3];
                case PlayerClass.Einherjar:
                    return new[] { AscendantElement.Lightning, AscendantElement.Pierce, AscendantElement.Holy }[pulse % 3];
                case PlayerClass.Ranger:
                    return new[] { AscendantElement.Pierce, AscendantElement.Wild, AscendantElement.Nature }[pulse % 3];
                case PlayerClass.Guardian:
                    return new[] { AscendantElement.Holy, AscendantElement.Earth, AscendantElement.Lightning }[pulse % 3];
                default:
                    return new[] { AscendantElement.Nature, AscendantElement.Wild, AscendantElement.Holy }[pulse % 3];
            }
        }

        /// <summary>
        /// Returns the ring color for each class. Every color uses an alpha of 0.95, and the
        /// closing ring in the routine uses plain white instead.
        /// </summary>
        private static Color AscensionColor(PlayerClass cls)
        {
            switch (cls)
            {
                case PlayerClass.Mage: return new Color(0.45f, 0.72f, 1f, 0.95f);
                case PlayerClass.Berserker: return new Color(1f, 0.2f, 0.08f, 0.95f);
                case PlayerClass.Necromancer: return new Color(0.48f, 0.95f, 0.55f, 0.95f);
                case PlayerClass.Einherjar: return new Color(1f, 0.78f, 0.25f, 0.95f);
                case PlayerClass.Ranger: return new Color(0.55f, 0.95f, 0.28f, 0.95f);
                case PlayerClass.Guardian: return new Color(0.68f, 0.85f, 1f, 0.95f);
                default: return new Color(0.28f, 1f, 0.62f, 0.95f);
            }
        }
    }
}
