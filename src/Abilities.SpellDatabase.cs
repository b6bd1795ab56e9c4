/*
 * Fills the spell rosters of the Mage, Berserker, Necromancer, Druid, Einherjar, Guardian and
 * Ranger classes inside the static constructor of the partial Abilities class, which runs once
 * before any static member of the class is first used. Each roster is an array of SpellDef
 * entries. Each entry pairs fixed numbers (unlock level, cooldown, stamina cost, sometimes a cast
 * time) and an icon item name with a CastAction method and a Describe lambda. Describe runs only
 * when it is called with a level, so its text reads helper results and TalentSystem checks on LP
 * at that moment. Opener spells and their one-element BaseOnly arrays are assigned before the path
 * rosters that list them first. Minion lists and caches are created empty near the end, and the
 * Ranger rosters come last.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Jotunn.Managers;
using Jotunn.Utils;

namespace ObleDor
{
    public static partial class Abilities
    {
        // ---- Mage spell database ----
        static Abilities()
        {
            // The three Mage openers are assigned first because the BaseOnly arrays and the path
            // rosters below read these fields when their array initializers run. A roster built
            // before its opener field was set would capture the field's default value instead.
            // Fireball's Describe passes Loc.F a localization key, an English format text and
            // AdjFireballDamage(lvl) for the {0} slot. That damage is recomputed each time the
            // description is requested, not fixed here.
            MageFireballBase = new SpellDef { Name = "Fireball", UnlockLevel = 1, Cooldown = 6f, StaminaCost = 20f, IconItem = "StaffFireball",
                CastAction = CastFireball, Describe = lvl => Loc.F("spell.fireball.desc", "Hurl a fireball ({0} damage)", AdjFireballDamage(lvl)) };

            // Ice Shards fills two slots. The shard count comes from IceShardCount(), which takes
            // no level, so only the per-shard damage from AdjIceShardDamage(lvl) changes with the
            // level passed in. Its cooldown 10 and cost 30 sit between Fireball (6 and 20) and
            // Lightning Bolt (12 and 35), the other two level-1 Mage openers.
            MageIceShardsBase = new SpellDef { Name = "Ice Shards", UnlockLevel = 1, Cooldown = 10f, StaminaCost = 30f, IconItem = "StaffIceShards",
                CastAction = CastIceShards, Describe = lvl => Loc.F("spell.ice_shards.desc", "Fan of {0} freezing shards ({1} damage each)", IceShardCount(), AdjIceShardDamage(lvl)) };

            // Lightning Bolt is the storm opener. It leads both the Stormcaller and Tempest
            // rosters and is the sole element of MageLightningBaseOnly. Its text has one slot, the
            // level-adjusted damage.
            MageLightningBoltBase = new SpellDef { Name = "Lightning Bolt", UnlockLevel = 1, Cooldown = 12f, StaminaCost = 35f, IconItem = "StaffLightning",
                CastAction = CastLightningBolt, Describe = lvl => Loc.F("spell.lightning_bolt.desc", "Crackling projectile ({0} damage)", AdjLightningBoltDamage(lvl)) };

            // Each Mage BaseOnly array wraps one opener in a one-element roster, apart from the
            // five-spell path rosters that begin with the same opener. Building these arrays after
            // the openers are assigned is what gives them a filled element.
            MageFireBaseOnly = new[] { MageFireballBase };
            // MageFrostBaseOnly holds Ice Shards alone. Cryomancer and Frostwarden both list the
            // same field as their first entry.
            MageFrostBaseOnly = new[] { MageIceShardsBase };
            // MageLightningBaseOnly holds Lightning Bolt alone, the same field that opens
            // Stormcaller and Tempest.
            MageLightningBaseOnly = new[] { MageLightningBoltBase };

            // Pyromancer unlocks at levels 1, 10, 20, 35 and 45, the pattern shared by the
            // five-spell path rosters of the Mage, Berserker, Necromancer, Druid, Einherjar and
            // Guardian lines. Pillar of Flame's format text leaves its parenthesis open after {0}.
            // The appended suffix closes it, either as ", strikes a second enemy)" when LP has
            // pyr_twinpillar or as a bare ")", so the key's text and the suffix must keep that
            // split. Flame Wave's "5 flames" is literal text. Meteor Shower alone here sets a
            // CastTime (2.5).
            PyromancerSpells = new[]
            {
                MageFireballBase,
                new SpellDef { Name = "Ring of Fire", UnlockLevel = 10, Cooldown = 20f, StaminaCost = 45f, IconItem = "SurtlingCore",
                    CastAction = CastRingOfFire, Describe = lvl => Loc.F("spell.ring_of_fire.desc", "{0} fireballs in every direction ({1} damage each)", RingCount(), AdjRingFireDamage(lvl)) },
                new SpellDef { Name = "Flame Wave", UnlockLevel = 20, Cooldown = 12f, StaminaCost = 30f, IconItem = "Torch",
                    CastAction = CastFlameWave, Describe = lvl => Loc.F("spell.flame_wave.desc", "A fan of 5 flames scorches everything ahead ({0} damage each)", AdjFlameWaveDamage(lvl)) },
                new SpellDef { Name = "Pillar of Flame", UnlockLevel = 35, Cooldown = 18f, StaminaCost = 40f, IconItem = "GoblinTotem",
                    CastAction = CastPillarOfFlame, Describe = lvl => Loc.F("spell.pillar_of_flame.desc", "A meteor crashes on the nearest foe ahead ({0} damage", AdjPillarDamage(lvl)) + (TalentSystem.Has(LP, "pyr_twinpillar") ? ", strikes a second enemy)" : ")") },
                new SpellDef { Name = "Meteor Shower", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f, IconItem = "Obsidian", CastTime = 2.5f,
                    CastAction = CastMeteorShower, Describe = lvl => Loc.F("spell.meteor_shower.desc", "{0} meteors rain in front of you ({1} damage each)", MeteorCount(), AdjMeteorDamage(lvl)) },
            };
            // Flame Summoner shares the Fireball opener with Pyromancer. Burning Ground prints
            // radius and duration with {0:0}, which rounds to a whole number (6.7 shows as 7), and
            // prints fire per second as the level-adjusted tick. The smn_emberpact talent only
            // appends a clause. Summon Magma Elemental uses Loc.T, the key-and-text call without
            // arguments, so its text never varies with level. Legion of Cinders reads
            // LegionCount() and LegionLifetime() without a level and has a CastTime of 2.
            FlameSummonerSpells = new[]
            {
                MageFireballBase,
                new SpellDef { Name = "Summon Fire Imp", UnlockLevel = 10, Cooldown = 12f, StaminaCost = 30f, IconItem = "TrophySurtling",
                    CastAction = CastSummonFireImp, Describe = lvl => Loc.F("spell.summon_fire_imp.desc", "A fire imp fights at your side (max {0})", FireImpCap()) },
                new SpellDef { Name = "Burning Ground", UnlockLevel = 20, Cooldown = 20f, StaminaCost = 40f, IconItem = "Coal",
                    CastAction = CastBurningGround, Describe = lvl => Loc.F("spell.burning_ground.desc", "Sets the ground ablaze ({0:0} m, {1:0} s, {2} fire/s)", BurningGroundRadius(), BurningGroundDuration(), AdjBurningTick(lvl)) + (TalentSystem.Has(LP, "smn_emberpact") ? " and mends your summons" : "") },
                new SpellDef { Name = "Summon Magma Elemental", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 60f, IconItem = "Obsidian",
                    CastAction = CastSummonMagmaElemental, Describe = lvl => Loc.T("spell.summon_magma_elemental.desc", "An elite elemental of molten rock serves you (one at a time)") },
                new SpellDef { Name = "Legion of Cinders", UnlockLevel = 45, Cooldown = 90f, StaminaCost = 80f, IconItem = "SurtlingCore", CastTime = 2f,
                    CastAction = CastLegionOfCinders, Describe = lvl => Loc.F("spell.legion_of_cinders.desc", "{0} fire imps burst from the earth for {1:0} s", LegionCount(), LegionLifetime()) },
            };
            // The Blizzard description shows BlizzardWaves, the count of its one-second waves, as
            // its duration.
            CryomancerSpells = new[]
            {
                MageIceShardsBase,
                new SpellDef { Name = "Frost Nova", UnlockLevel = 10, Cooldown = 15f, StaminaCost = 30f, IconItem = "FreezeGland",
                    CastAction = CastFrostNova, Describe = lvl => Loc.F("spell.frost_nova.desc", "Explosion of frost around you ({0} damage, {1:0} m)", AdjFrostNovaDamage(lvl), FrostNovaRadius()) },
                new SpellDef { Name = "Glacial Spike", UnlockLevel = 20, Cooldown = 8f, StaminaCost = 30f, IconItem = "Crystal",
                    CastAction = CastGlacialSpike, Describe = lvl => Loc.F("spell.glacial_spike.desc", "A massive spear of ice ({0} damage)", AdjGlacialSpikeDamage(lvl)) },
                new SpellDef { Name = "Blizzard", UnlockLevel = 35, Cooldown = 25f, StaminaCost = 55f, IconItem = "FreezeGland", CastTime = 1.5f,
                    CastAction = CastBlizzard, Describe = lvl => Loc.F("spell.blizzard.desc", "A blizzard rages ahead for {0} s ({1} frost/s, {2:0} m)", BlizzardWaves, AdjBlizzardTick(lvl), BlizzardRadius()) },
                new SpellDef { Name = "Absolute Zero", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 2.5f,
                    CastAction = CastAbsoluteZero, Describe = lvl => Loc.F("spell.absolute_zero.desc", "Winter itself erupts around you ({0} damage, {1:0} m)", AdjAbsoluteZeroDamage(lvl), AbsoluteZeroRadius) },
            };
            // Winter's Grasp shows GraspDuration, and the Fimbulwinter format string has a literal
            // "20 s" written into it. Neither comes from a helper.
            FrostwardenSpells = new[]
            {
                MageIceShardsBase,
                new SpellDef { Name = "Rune Shield", UnlockLevel = 10, Cooldown = 60f, StaminaCost = 40f, IconItem = "StaffShield",
                    CastAction = CastRuneShield, Describe = lvl => Loc.F("spell.rune_shield.desc", "Protective dome ({0:0} m, {1:0} s): armors whoever is inside, dissolves projectiles and repels enemies", DomeRadius(), DomeDuration()) },
                new SpellDef { Name = "Frost Armor", UnlockLevel = 20, Cooldown = 30f, StaminaCost = 30f, IconItem = "ArmorWolfChest",
                    CastAction = CastFrostArmor, Describe = lvl => Loc.F("spell.frost_armor.desc", "A shell of living ice armors you for {0:0} s", FrostArmorDuration()) + (TalentSystem.Has(LP, "fw_chillguard") ? " and bites attackers" : "") },
                new SpellDef { Name = "Winter's Grasp", UnlockLevel = 35, Cooldown = 20f, StaminaCost = 40f, IconItem = "FreezeGland",
                    CastAction = CastWintersGrasp, Describe = lvl => Loc.F("spell.winter_s_grasp.desc", "Freezes the ground ahead ({0:0} m, {1:0} s, {2} frost/s)", GraspRadius(), GraspDuration, AdjGraspTick(lvl)) },
                new SpellDef { Name = "Fimbulwinter", UnlockLevel = 45, Cooldown = 90f, StaminaCost = 80f, IconItem = "TrophySGolem", CastTime = 2.5f,
                    CastAction = CastFimbulwinter, Describe = lvl => Loc.F("spell.fimbulwinter.desc", "The great winter: a vast dome ({0:0} m, 20 s) and a killing frost ({1} damage)", FimbulRadius(), AdjFimbulBlastDamage(lvl)) },
            };
            // Chain Lightning shows 1 + ChainJumps() as the number of enemies, counting the first
            // target plus each jump. If ChainJumps() returns 3, the text reads "leaps to 4
            // enemies". Static Field fills three slots, with radius and duration rounded to whole
            // numbers. Wrath of Thor reads ThorBolts without a call, while the other counts here
            // come from helper methods. Lightning Storm and Wrath of Thor are the only entries
            // with cast times, 1.5 and 2.5.
            StormcallerSpells = new[]
            {
                MageLightningBoltBase,
                new SpellDef { Name = "Chain Lightning", UnlockLevel = 10, Cooldown = 8f, StaminaCost = 30f, IconItem = "Thunderstone",
                    CastAction = CastChainLightning, Describe = lvl => Loc.F("spell.chain_lightning.desc", "A bolt that leaps to {0} enemies ({1} damage, fading each jump)", 1 + ChainJumps(), AdjChainDamage(lvl)) },
                new SpellDef { Name = "Static Field", UnlockLevel = 20, Cooldown = 18f, StaminaCost = 40f, IconItem = "Chain",
                    CastAction = CastStaticField, Describe = lvl => Loc.F("spell.static_field.desc", "Electrifies the ground ahead ({0:0} m, {1:0} s, {2} lightning/s)", FieldRadius(), FieldDuration(), AdjFieldTick(lvl)) },
                new SpellDef { Name = "Lightning Storm", UnlockLevel = 35, Cooldown = 30f, StaminaCost = 60f, IconItem = "TrophyEikthyr", CastTime = 1.5f,
                    CastAction = CastLightningStorm, Describe = lvl => Loc.F("spell.lightning_storm.desc", "{0} bolts strike nearby enemies ({1} damage each)", StormBolts(), AdjStormBoltDamage(lvl)) },
                new SpellDef { Name = "Wrath of Thor", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f, IconItem = "SledgeStagbreaker", CastTime = 2.5f,
                    CastAction = CastWrathOfThor, Describe = lvl => Loc.F("spell.wrath_of_thor.desc", "{0} godly bolts hammer everything around you ({1} damage each)", ThorBolts, AdjThorBoltDamage(lvl)) },
            };
            // Eye of the Storm shows EyeDuration; only its radius and damage come from
            // helpers.
            TempestSpells = new[]
            {
                MageLightningBoltBase,
                new SpellDef { Name = "Blink", UnlockLevel = 10, Cooldown = 10f, StaminaCost = 25f, IconItem = "Feathers",
                    CastAction = CastBlink, Describe = lvl => Loc.F("spell.blink.desc", "You become lightning: flash {0:0} m forward", BlinkDistance()) + (TalentSystem.Has(LP, "tm_slipstream") ? " and surge with power" : "") },
                new SpellDef { Name = "Storm Shroud", UnlockLevel = 20, Cooldown = 25f, StaminaCost = 30f, IconItem = "Wisp",
                    CastAction = CastStormShroud, Describe = lvl => Loc.F("spell.storm_shroud.desc", "Crackling static wraps you for {0:0} s: whoever strikes you gets zapped", ShroudDuration()) },
                new SpellDef { Name = "Ball Lightning", UnlockLevel = 35, Cooldown = 20f, StaminaCost = 45f, IconItem = "Thunderstone",
                    CastAction = CastBallLightning, Describe = lvl => Loc.F("spell.ball_lightning.desc", "A roaming orb of lightning ({0:0} s, {1} lightning per zap)", BallDuration(), AdjBallTick(lvl)) },
                new SpellDef { Name = "Eye of the Storm", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f, IconItem = "TrophyEikthyr", CastTime = 2f,
                    CastAction = CastEyeOfTheStorm, Describe = lvl => Loc.F("spell.eye_of_the_storm.desc", "The storm follows YOU for {0:0} s, smiting foes within {1:0} m ({2} damage)", EyeDuration, EyeRadius(), AdjEyeBoltDamage(lvl)) },
            };

            // ---- Berserker roster: three weapons, three school chords ----
            BersCrushingBlow = new SpellDef { Name = "Crushing Blow", UnlockLevel = 1, Cooldown = 5f, StaminaCost = 15f,
                IconItem = "MaceBronze", CastAction = CastCrushingBlow,
                Describe = lvl => Loc.F("spell.crushing_blow.desc", "A heavy blow smashes the ground ahead ({0} blunt, {1:0.#} m) — enemies stagger", AdjCrushingBlowDamage(lvl), CrushingBlowRadius()) };
            // Cleave's bleed clause tests TalentSystem.Rank(LP, "re_bleed") > 0 rather than Has,
            // so any rank above zero appends " and makes them bleed". Its radius uses {1:0.#},
            // which keeps at most one decimal: 3.26 shows as 3.3 and 4.0 shows as 4. Cleave opens
            // both the Reaver and Ravager rosters and is the element of BersRendingBaseOnly.
            BersCleave = new SpellDef { Name = "Cleave", UnlockLevel = 1, Cooldown = 5f, StaminaCost = 15f,
                IconItem = "AxeIron", CastAction = CastCleave,
                Describe = lvl => Loc.F("spell.cleave.desc", "A wide arc cuts everything in front ({0} slash, {1:0.#} m)", AdjCleaveDamage(lvl), CleaveRadius()) + (TalentSystem.Rank(LP, "re_bleed") > 0 ? " and makes them bleed" : "") };
            // Spear Throw is the third Berserker opener. Its cooldown is 6, against 5 for Crushing
            // Blow and Cleave, and it leads both the Lancer and Warhound rosters.
            BersSpearThrow = new SpellDef { Name = "Spear Throw", UnlockLevel = 1, Cooldown = 6f, StaminaCost = 15f,
                IconItem = "SpearBronze", CastAction = CastSpearThrow,
                Describe = lvl => Loc.F("spell.spear_throw.desc", "Hurl an ancient spear ({0} pierce)", AdjSpearThrowDamage(lvl)) };

            // BersCrushingBaseOnly holds Crushing Blow alone. Juggernaut and Earthshaker start
            // from the same field, so this array must be built after BersCrushingBlow is assigned,
            // or its element would be that field's default.
            BersCrushingBaseOnly = new[] { BersCrushingBlow };
            // BersRendingBaseOnly holds Cleave alone, the opener shared by the Reaver and Ravager
            // rosters.
            BersRendingBaseOnly = new[] { BersCleave };
            // BersHuntingBaseOnly holds Spear Throw alone, the opener shared by the Lancer and
            // Warhound rosters.
            BersHuntingBaseOnly = new[] { BersSpearThrow };

            // Juggernaut builds on Crushing Blow. Iron Skin, War Cry and Berserker Fury are
            // written again as separate SpellDef literals in Reaver, Earthshaker, Ravager and
            // Warhound, with the same cooldown, stamina cost and localization key. A balance
            // change to one of them has to be repeated in each literal. Berserker Fury's percent
            // and duration come from FuryPercent() and FuryDuration() without a level, so only
            // those helpers move its numbers.
            JuggernautSpells = new[]
            {
                BersCrushingBlow,
                new SpellDef { Name = "Iron Skin", UnlockLevel = 10, Cooldown = 60f, StaminaCost = 30f,
                    IconItem = "ArmorIronChest", CastAction = CastIronSkin,
                    Describe = lvl => Loc.F("spell.iron_skin.desc", "Your skin turns to iron: massive defense for {0:0} s", IronSkinDuration()) },
                new SpellDef { Name = "War Cry", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 20f,
                    IconItem = "TrophyBoar", CastAction = CastWarCry,
                    Describe = lvl => Loc.F("spell.war_cry.desc", "Repels and damages nearby enemies ({0} blunt, {1:0.#} m)", AdjWarCryDamage(lvl), WarCryRadius()) },
                new SpellDef { Name = "Berserker Fury", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 30f,
                    IconItem = "TrophyWolf", CastAction = CastFury,
                    Describe = lvl => Loc.F("spell.berserker_fury.desc", "+{0}% damage and nearly free attacks for {1:0} s", FuryPercent(), FuryDuration()) },
                new SpellDef { Name = "Titanic Slam", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 60f,
                    IconItem = "SledgeDemolisher", CastAction = CastTitanicSlam,
                    Describe = lvl => Loc.F("spell.titanic_slam.desc", "Leap skyward and crash down ({0} blunt, {1:0.#} m)", AdjSlamDamage(lvl), SlamRadius()) },
            };

            // Earthshaker's Cataclysm reports SlamRadius(), the same helper Titanic Slam uses, so
            // both show one radius. Fault Line's length uses {1:0} and shows whole meters, and its
            // damage comes from AdjFaultLineDamage(lvl). War Cry unlocks at 35 here, against 20 in
            // Juggernaut, with identical cooldown, cost and text.
            EarthshakerSpells = new[]
            {
                BersCrushingBlow,
                new SpellDef { Name = "Seismic Blow", UnlockLevel = 10, Cooldown = 12f, StaminaCost = 30f,
                    IconItem = "SledgeIron", CastAction = CastSeismicBlow,
                    Describe = lvl => Loc.F("spell.seismic_blow.desc", "Make the earth tremble ({0} blunt, {1:0.#} m)", AdjSeismicDamage(lvl), SeismicRadius()) },
                new SpellDef { Name = "Fault Line", UnlockLevel = 20, Cooldown = 15f, StaminaCost = 35f,
                    IconItem = "SledgeStagbreaker", CastAction = CastFaultLine,
                    Describe = lvl => Loc.F("spell.fault_line.desc", "The ground erupts in a line ahead ({0} blunt, {1:0} m) — enemies stagger", AdjFaultLineDamage(lvl), FaultLineLength()) },
                new SpellDef { Name = "War Cry", UnlockLevel = 35, Cooldown = 10f, StaminaCost = 20f,
                    IconItem = "TrophyBoar", CastAction = CastWarCry,
                    Describe = lvl => Loc.F("spell.war_cry.desc", "Repels and damages nearby enemies ({0} blunt, {1:0.#} m)", AdjWarCryDamage(lvl), WarCryRadius()) },
                new SpellDef { Name = "Cataclysm", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 60f,
                    IconItem = "SledgeDemolisher", CastAction = CastCataclysm,
                    Describe = lvl => Loc.F("spell.cataclysm.desc", "Leap and shatter the earth ({0} blunt, {1:0.#} m) — a second wave follows", AdjCataclysmDamage(lvl), SlamRadius()) },
            };

            // Whirlwind and Bloodbath show their duration as ticks times 0.5. If WhirlTicks()
            // returns 6 the text reads 3 s, and with 5 ticks {0:0.#} prints 2.5 s. Rend's
            // CastAction is CastRupture, and its numbers come from AdjRuptureDamage and
            // RuptureBleedDuration, so the Rend name and the Rupture helpers belong to one spell.
            // Bloodbath's heal-per-enemy clause is fixed text.
            ReaverSpells = new[]
            {
                BersCleave,
                new SpellDef { Name = "Whirlwind", UnlockLevel = 10, Cooldown = 25f, StaminaCost = 45f,
                    IconItem = "AtgeirBlackmetal", CastAction = CastWhirlwind,
                    Describe = lvl => Loc.F("spell.whirlwind.desc", "Spinning blades for {0:0.#} s ({1} slash per hit, {2:0.#} m)", WhirlTicks() * 0.5f, AdjWhirlDamage(lvl), WhirlRadius()) },
                new SpellDef { Name = "Rend", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 25f,
                    IconItem = "KnifeBlackMetal", CastAction = CastRupture,
                    Describe = lvl => Loc.F("spell.rend.desc", "A savage cut ({0} slash) that bleeds for {1:0} s", AdjRuptureDamage(lvl), RuptureBleedDuration()) },
                new SpellDef { Name = "Iron Skin", UnlockLevel = 35, Cooldown = 60f, StaminaCost = 30f,
                    IconItem = "ArmorIronChest", CastAction = CastIronSkin,
                    Describe = lvl => Loc.F("spell.iron_skin.desc", "Your skin turns to iron: massive defense for {0:0} s", IronSkinDuration()) },
                new SpellDef { Name = "Bloodbath", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 60f,
                    IconItem = "AxeBlackMetal", CastAction = CastBloodbath,
                    Describe = lvl => Loc.F("spell.bloodbath.desc", "A storm of blades for {0:0.#} s ({1} slash per hit, {2:0.#} m) — heals you per enemy struck", BloodbathTicks() * 0.5f, AdjBloodbathDamage(lvl), BloodbathRadius()) },
            };

            // Ravager and Lancer both list a Charge entry that runs CastCharge and shows
            // AdjChargeDamage(lvl). Execute shows ExecuteBonusPercent() as the upper bound of its
            // bonus against wounded enemies, next to its base level-adjusted damage. Rampage
            // prints RampageHits() strikes, each at AdjRampageDamage(lvl). Berserker Fury appears
            // here at level 35 as in Juggernaut.
            RavagerSpells = new[]
            {
                BersCleave,
                new SpellDef { Name = "Charge", UnlockLevel = 10, Cooldown = 8f, StaminaCost = 20f,
                    IconItem = "AxeIron", CastAction = CastCharge,
                    Describe = lvl => Loc.F("spell.charge.desc", "Forward dash that tramples enemies ({0} slash)", AdjChargeDamage(lvl)) },
                new SpellDef { Name = "Execute", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 25f,
                    IconItem = "AxeBlackMetal", CastAction = CastExecute,
                    Describe = lvl => Loc.F("spell.execute.desc", "A brutal strike on the foe ahead ({0} slash, up to +{1}% vs wounded enemies)", AdjExecuteDamage(lvl), ExecuteBonusPercent()) },
                new SpellDef { Name = "Berserker Fury", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 30f,
                    IconItem = "TrophyWolf", CastAction = CastFury,
                    Describe = lvl => Loc.F("spell.berserker_fury.desc", "+{0}% damage and nearly free attacks for {1:0} s", FuryPercent(), FuryDuration()) },
                new SpellDef { Name = "Rampage", UnlockLevel = 45, Cooldown = 45f, StaminaCost = 55f,
                    IconItem = "SwordIron", CastAction = CastRampage,
                    Describe = lvl => Loc.F("spell.rampage.desc", "A frenzy of {0} strikes on the enemy ahead ({1} slash each)", RampageHits(), AdjRampageDamage(lvl)) },
            };

            // Spear Storm sets CastTime to 0 explicitly, where the other Lancer entries leave it
            // out. Impale appends " and drags them to you" only when LP has la_impalepull. Spear
            // Barrage takes its count from SpearVolleyCount() and its per-spear damage from
            // AdjSpearVolleyDamage(lvl). Spear Storm fills three slots: count, per-spear damage
            // and a radius shown with one optional decimal.
            LancerSpells = new[]
            {
                BersSpearThrow,
                new SpellDef { Name = "Charge", UnlockLevel = 10, Cooldown = 8f, StaminaCost = 20f,
                    IconItem = "AxeIron", CastAction = CastCharge,
                    Describe = lvl => Loc.F("spell.charge.desc", "Lance forward, trampling enemies ({0} pierce)", AdjChargeDamage(lvl)) },
                new SpellDef { Name = "Spear Barrage", UnlockLevel = 20, Cooldown = 8f, StaminaCost = 25f,
                    IconItem = "SpearChitin", CastAction = CastSpearBarrage,
                    Describe = lvl => Loc.F("spell.spear_barrage.desc", "Hurl a fan of {0} spears ({1} pierce each)", SpearVolleyCount(), AdjSpearVolleyDamage(lvl)) },
                new SpellDef { Name = "Impale", UnlockLevel = 35, Cooldown = 12f, StaminaCost = 35f,
                    IconItem = "SpearChitin", CastAction = CastImpale,
                    Describe = lvl => Loc.F("spell.impale.desc", "A heavy spear runs through the foes ahead ({0} pierce)", AdjImpaleDamage(lvl)) + (TalentSystem.Has(LP, "la_impalepull") ? " and drags them to you" : "") },
                new SpellDef { Name = "Spear Storm", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f,
                    IconItem = "SpearBronze", CastTime = 0f, CastAction = CastSpearStorm,
                    Describe = lvl => Loc.F("spell.spear_storm.desc", "{0} spears rain from the sky ({1} pierce each, {2:0.#} m)", SpearStormCount(), AdjSpearStormDamage(lvl), SpearStormRadius()) },
            };

            // Pounce prints PounceRange() rounded to whole meters as the reach for finding the
            // nearest foe. Rapid Throw's count and Wild Hunt's percent and duration take no level,
            // so only the damage helpers receive lvl. Warhound shares Berserker Fury with
            // Juggernaut and Ravager, and is the only Berserker path ending in a self-buff instead
            // of a damage spell.
            WarhoundSpells = new[]
            {
                BersSpearThrow,
                new SpellDef { Name = "Pounce", UnlockLevel = 10, Cooldown = 8f, StaminaCost = 20f,
                    IconItem = "SpearChitin", CastAction = CastPounce,
                    Describe = lvl => Loc.F("spell.pounce.desc", "Leap onto the nearest foe within {0:0} m ({1} pierce)", PounceRange(), AdjPounceDamage(lvl)) },
                new SpellDef { Name = "Rapid Throw", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 25f,
                    IconItem = "SpearBronze", CastAction = CastRapidThrow,
                    Describe = lvl => Loc.F("spell.rapid_throw.desc", "Hurl {0} spears in quick succession ({1} pierce each)", RapidThrowCount(), AdjRapidThrowDamage(lvl)) },
                new SpellDef { Name = "Berserker Fury", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 30f,
                    IconItem = "TrophyWolf", CastAction = CastFury,
                    Describe = lvl => Loc.F("spell.berserker_fury.desc", "+{0}% damage and nearly free attacks for {1:0} s", FuryPercent(), FuryDuration()) },
                new SpellDef { Name = "Wild Hunt", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 50f,
                    IconItem = "TrophyWolf", CastAction = CastWildHunt,
                    Describe = lvl => Loc.F("spell.wild_hunt.desc", "The hunt takes you: +{0}% attack, faster and tireless for {1:0} s", WildHuntPercent(), WildHuntDuration()) },
            };

            // ---- Necromancer roster: three school chords per path ----
            NecromancerSpells = new[]
            {
                new SpellDef { Name = "Life Drain", UnlockLevel = 10, Cooldown = 8f, StaminaCost = 20f, IconItem = "Bloodbag",
                    CastAction = CastLifeDrain, Describe = lvl => Loc.F("spell.life_drain.desc", "Drain the life of nearby enemies ({0} damage, {1} HP healed per enemy hit)", AdjDrainDamage(lvl), AdjDrainHeal(lvl)) },
                new SpellDef { Name = "Summon Skeleton", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 30f, IconItem = "TrophySkeleton",
                    CastAction = CastSummonSkeleton, Describe = lvl => Loc.F("spell.summon_skeleton.desc", "Raise a skeleton that fights for you (max {0})", MaxSkeletons(lvl)) },
                new SpellDef { Name = "Ooze Bomb", UnlockLevel = 30, Cooldown = 8f, StaminaCost = 25f, IconItem = "Ooze",
                    CastAction = CastOozeBomb, Describe = lvl => Loc.F("spell.ooze_bomb.desc", "Throw a bomb that bursts into a poison cloud ({0} poison damage)", AdjOozeDamage(lvl)) },
                new SpellDef { Name = "Toxic Cloud", UnlockLevel = 40, Cooldown = 20f, StaminaCost = 40f, IconItem = "Guck", CastTime = 1.5f,
                    CastAction = CastToxicCloud, Describe = lvl => Loc.F("spell.toxic_cloud.desc", "Bonemass miasma in front of you: {0} waves of poison ({1} damage each, {2:0} m)", ToxicWaves(), AdjToxicTick(lvl), ToxicRadius()) },
                new SpellDef { Name = "Spectral Wave", UnlockLevel = 50, Cooldown = 18f, StaminaCost = 45f, IconItem = "Entrails",
                    CastAction = CastSpectralWave, Describe = lvl => Loc.F("spell.spectral_wave.desc", "Wave of spirits that rends and repels ({0} damage, 8 m)", AdjSpectralDamage(lvl)) },
                new SpellDef { Name = "Bone Armor", UnlockLevel = 60, Cooldown = 60f, StaminaCost = 30f, IconItem = "BoneFragments",
                    CastAction = CastBoneArmor, Describe = lvl => Loc.F("spell.bone_armor.desc", "Ancient bones armor you for {0:0} seconds", BoneArmorDuration()) },
                new SpellDef { Name = "Putrid Rain", UnlockLevel = 70, Cooldown = 30f, StaminaCost = 60f, IconItem = "BombOoze", CastTime = 2f,
                    CastAction = CastPutridRain, Describe = lvl => Loc.F("spell.putrid_rain.desc", "{0} ooze bombs rain down in front of you ({1} poison damage each)", PutridBombs(), AdjPutridDamage(lvl)) },
                new SpellDef { Name = "Army of the Dead", UnlockLevel = 80, Cooldown = 90f, StaminaCost = 80f, IconItem = "TrophyDraugrElite", CastTime = 2.5f,
                    CastAction = CastArmyOfTheDead, Describe = lvl => Loc.F("spell.army_of_the_dead.desc", "{0} skeletons rise for {1:0} s plus a spectral blast ({2} damage, 10 m)", ArmyCount(), ArmyLifetime, AdjSpectralDamage(lvl)) },
            };
            // OverlordSpells keeps NecromancerSpells' eight slots at levels 10 through 80. It
            // swaps in Summon Revenant, Bone Pact and Endless Legion and gives Spectral Wave
            // cooldown 15 and cost 35 instead of 18 and 45. Endless Legion runs CastArmyOfTheDead,
            // the same cast as Army of the Dead, under its own key. Summon Revenant reports
            // MaxSkeletons(lvl) as a minion cap, the same figure Summon Skeleton shows.
            OverlordSpells = new[]
            {
                new SpellDef { Name = "Life Drain", UnlockLevel = 10, Cooldown = 8f, StaminaCost = 20f, IconItem = "TrophySkeleton",
                    CastAction = CastLifeDrain, Describe = lvl => Loc.F("spell.life_drain.desc", "Drain the life of nearby enemies ({0} damage, {1} HP healed per enemy hit)", AdjDrainDamage(lvl), AdjDrainHeal(lvl)) },
                new SpellDef { Name = "Summon Revenant", UnlockLevel = 20, Cooldown = 12f, StaminaCost = 35f, IconItem = "TrophySkeletonPoison",
                    CastAction = CastSummonRevenant, Describe = lvl => Loc.F("spell.summon_revenant.desc", "Raise an ELITE skeleton with fearsome strength (max {0} minions)", MaxSkeletons(lvl)) },
                new SpellDef { Name = "Ooze Bomb", UnlockLevel = 30, Cooldown = 8f, StaminaCost = 25f, IconItem = "Ooze",
                    CastAction = CastOozeBomb, Describe = lvl => Loc.F("spell.ooze_bomb.desc", "Throw a bomb that bursts into a poison cloud ({0} poison damage)", AdjOozeDamage(lvl)) },
                new SpellDef { Name = "Toxic Cloud", UnlockLevel = 40, Cooldown = 20f, StaminaCost = 40f, IconItem = "Guck", CastTime = 1.5f,
                    CastAction = CastToxicCloud, Describe = lvl => Loc.F("spell.toxic_cloud.desc", "Bonemass miasma in front of you: {0} waves of poison ({1} damage each, {2:0} m)", ToxicWaves(), AdjToxicTick(lvl), ToxicRadius()) },
                new SpellDef { Name = "Spectral Wave", UnlockLevel = 50, Cooldown = 15f, StaminaCost = 35f, IconItem = "TrophyWraith",
                    CastAction = CastSpectralWave, Describe = lvl => Loc.F("spell.spectral_wave.desc", "Wave of spirits that rends and repels ({0} damage, 8 m)", AdjSpectralDamage(lvl)) },
                new SpellDef { Name = "Bone Pact", UnlockLevel = 60, Cooldown = 60f, StaminaCost = 30f, IconItem = "BoneFragments",
                    CastAction = CastBonePact, Describe = lvl => Loc.F("spell.bone_pact.desc", "Ancient bones armor you for {0:0} s while your minions are healed and enraged (+{1}% damage for {2:0} s)", BoneArmorDuration(), PactBonusPercent(), PactDuration()) },
                new SpellDef { Name = "Putrid Rain", UnlockLevel = 70, Cooldown = 30f, StaminaCost = 60f, IconItem = "BombOoze", CastTime = 2f,
                    CastAction = CastPutridRain, Describe = lvl => Loc.F("spell.putrid_rain.desc", "{0} ooze bombs rain down in front of you ({1} poison damage each)", PutridBombs(), AdjPutridDamage(lvl)) },
                new SpellDef { Name = "Endless Legion", UnlockLevel = 80, Cooldown = 90f, StaminaCost = 80f, IconItem = "TrophyDraugrElite", CastTime = 2.5f,
                    CastAction = CastArmyOfTheDead, Describe = lvl => Loc.F("spell.endless_legion.desc", "{0} skeletons rise for {1:0} s plus a spectral blast ({2} damage, 10 m)", ArmyCount(), ArmyLifetime, AdjSpectralDamage(lvl)) },
            };
            // Necromancer single-school roster (one pure line).
            NecroOozeBomb = new SpellDef { Name = "Ooze Bomb", UnlockLevel = 1, Cooldown = 8f, StaminaCost = 25f,
                IconItem = "Ooze", CastAction = CastOozeBomb,
                Describe = lvl => Loc.F("spell.ooze_bomb.desc", "Throw a bomb that bursts into a poison cloud ({0} poison damage)", AdjOozeDamage(lvl)) };
            // This level-1 Life Drain opens Reaper and Banshee and fills NecroSpiritBaseOnly. Its
            // Describe shows two level-adjusted figures: damage from AdjDrainDamage(lvl) and HP
            // per enemy from AdjDrainHeal(lvl). Cooldown and cost match the level-10 Life Drain
            // entries in NecromancerSpells and OverlordSpells.
            NecroLifeDrain = new SpellDef { Name = "Life Drain", UnlockLevel = 1, Cooldown = 8f, StaminaCost = 20f,
                IconItem = "Bloodbag", CastAction = CastLifeDrain,
                Describe = lvl => Loc.F("spell.life_drain.desc", "Drain the life of nearby enemies ({0} spirit, {1} HP per enemy)", AdjDrainDamage(lvl), AdjDrainHeal(lvl)) };
            // Level-1 Summon Skeleton opens Bonelord and Deathknight. Its cap is
            // MaxSkeletons(lvl), so the maximum shown depends on the level passed to Describe,
            // unlike the companion caps of the Druid roster, which take no level.
            NecroSummonSkeleton = new SpellDef { Name = "Summon Skeleton", UnlockLevel = 1, Cooldown = 10f, StaminaCost = 30f,
                IconItem = "TrophySkeleton", CastAction = CastSummonSkeleton,
                Describe = lvl => Loc.F("spell.summon_skeleton.desc", "Raise a skeleton that fights for you (max {0})", MaxSkeletons(lvl)) };
            // NecroPlagueBaseOnly holds the level-1 Ooze Bomb alone, the opener of Pestilent and
            // Blightcaller. Ooze Bomb's text shows only AdjOozeDamage(lvl).
            NecroPlagueBaseOnly = new[] { NecroOozeBomb };
            // NecroSpiritBaseOnly holds the level-1 Life Drain, the same field that opens the
            // Reaper and Banshee rosters.
            NecroSpiritBaseOnly = new[] { NecroLifeDrain };
            // NecroBoneBaseOnly holds the level-1 Summon Skeleton, the same field that opens
            // Bonelord and Deathknight.
            NecroBoneBaseOnly = new[] { NecroSummonSkeleton };

            // Pestilent — the Plague line.
            PestilentSpells = new[]
            {
                NecroOozeBomb,
                new SpellDef { Name = "Toxic Cloud", UnlockLevel = 10, Cooldown = 20f, StaminaCost = 40f, IconItem = "Guck",
                    CastAction = CastToxicCloud, Describe = lvl => Loc.F("spell.toxic_cloud.desc", "Bonemass miasma: {0} waves of poison ({1} each, {2:0} m)", ToxicWaves(), AdjToxicTick(lvl), ToxicRadius()) },
                new SpellDef { Name = "Putrid Rain", UnlockLevel = 20, Cooldown = 24f, StaminaCost = 55f, IconItem = "BombOoze", CastTime = 1.5f,
                    CastAction = CastPutridRain, Describe = lvl => Loc.F("spell.putrid_rain.desc", "{0} ooze bombs rain down ({1} poison each)", PutridBombs(), AdjPutridDamage(lvl)) },
                new SpellDef { Name = "Plague Nova", UnlockLevel = 35, Cooldown = 14f, StaminaCost = 40f, IconItem = "Guck",
                    CastAction = CastPlagueNova, Describe = lvl => Loc.F("spell.plague_nova.desc", "A burst of toxin around you ({0} poison, {1:0} m)", AdjPlagueNovaDamage(lvl), PlagueNovaRadius()) },
                new SpellDef { Name = "Pandemic", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f, IconItem = "TrophyBonemass",
                    CastAction = CastPandemic, Describe = lvl => Loc.F("spell.pandemic.desc", "A great festering field ({0:0} m, {1:0} s, {2} poison/s)", PandemicRadius(), PandemicDuration(), AdjPandemicTick(lvl)) },
            };
            // Blightcaller — the Blight line (sharper sprays).
            BlightcallerSpells = new[]
            {
                NecroOozeBomb,
                new SpellDef { Name = "Plague Bolt", UnlockLevel = 10, Cooldown = 6f, StaminaCost = 20f, IconItem = "Guck",
                    CastAction = CastPlagueBolt, Describe = lvl => Loc.F("spell.plague_bolt.desc", "A fast bolt of venom ({0} poison), piercing {1} enemies", AdjPlagueBoltDamage(lvl), PlagueBoltPierce()) },
                new SpellDef { Name = "Toxic Cloud", UnlockLevel = 20, Cooldown = 20f, StaminaCost = 40f, IconItem = "Guck",
                    CastAction = CastToxicCloud, Describe = lvl => Loc.F("spell.toxic_cloud.desc", "Bonemass miasma: {0} waves of poison ({1} each, {2:0} m)", ToxicWaves(), AdjToxicTick(lvl), ToxicRadius()) },
                new SpellDef { Name = "Corrode", UnlockLevel = 35, Cooldown = 10f, StaminaCost = 30f, IconItem = "Entrails",
                    CastAction = CastCorrode, Describe = lvl => Loc.F("spell.corrode.desc", "Rot the foe ahead: {0} poison over {1:0} s", AdjCorrodeDamage(lvl), CorrodeDuration()) + (TalentSystem.Has(LP, "bli_notable") ? ", spreading to a nearby enemy" : "") },
                new SpellDef { Name = "Putrid Rain", UnlockLevel = 45, Cooldown = 30f, StaminaCost = 60f, IconItem = "BombOoze", CastTime = 1.5f,
                    CastAction = CastPutridRain, Describe = lvl => Loc.F("spell.putrid_rain.desc", "{0} ooze bombs rain down ({1} poison each)", PutridBombs(), AdjPutridDamage(lvl)) },
            };
            // Reaper — the spirit line (soul damage, lifesteal).
            ReaperSpells = new[]
            {
                NecroLifeDrain,
                new SpellDef { Name = "Spectral Wave", UnlockLevel = 10, Cooldown = 18f, StaminaCost = 45f, IconItem = "Entrails",
                    CastAction = CastSpectralWave, Describe = lvl => Loc.F("spell.spectral_wave.desc", "Wave of spirits that rends and repels ({0} spirit, 8 m)", AdjSpectralDamage(lvl)) },
                new SpellDef { Name = "Soul Rip", UnlockLevel = 20, Cooldown = 7f, StaminaCost = 20f, IconItem = "TrophyWraith",
                    CastAction = CastSoulRip, Describe = lvl => Loc.F("spell.soul_rip.desc", "A spectral lance ({0} spirit) that heals you {1} HP", AdjSoulRipDamage(lvl), SoulRipHeal(lvl)) },
                new SpellDef { Name = "Bone Armor", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 30f, IconItem = "BoneFragments",
                    CastAction = CastBoneArmor, Describe = lvl => Loc.F("spell.bone_armor.desc", "Ancient bones armor you for {0:0} s", BoneArmorDuration()) },
                new SpellDef { Name = "Death Coil", UnlockLevel = 45, Cooldown = 45f, StaminaCost = 60f, IconItem = "TrophyDraugr",
                    CastAction = CastDeathCoil, Describe = lvl => Loc.F("spell.death_coil.desc", "A wave of death ({0} spirit, {1:0} m) that heals you", AdjDeathCoilDamage(lvl), DeathCoilRadius()) },
            };
            // Banshee — pure wail/aura line (no minions).
            BansheeSpells = new[]
            {
                NecroLifeDrain,
                new SpellDef { Name = "Spectral Wave", UnlockLevel = 10, Cooldown = 18f, StaminaCost = 45f, IconItem = "Entrails",
                    CastAction = CastSpectralWave, Describe = lvl => Loc.F("spell.spectral_wave.desc", "Wave of spirits that rends and repels ({0} spirit, 8 m)", AdjSpectralDamage(lvl)) },
                new SpellDef { Name = "Wail", UnlockLevel = 20, Cooldown = 12f, StaminaCost = 35f, IconItem = "TrophyDraugr",
                    CastAction = CastWail, Describe = lvl => Loc.F("spell.wail.desc", "A ghastly scream ({0} spirit, {1:0} m) that hurls foes back", AdjWailDamage(lvl), WailRadius()) },
                new SpellDef { Name = "Spirit Nova", UnlockLevel = 35, Cooldown = 14f, StaminaCost = 40f, IconItem = "TrophyWraith",
                    CastAction = CastSpiritNova, Describe = lvl => Loc.F("spell.spirit_nova.desc", "A burst of spirits around you ({0} spirit, {1:0} m)", AdjSpiritNovaDamage(lvl), SpiritNovaRadius()) },
                new SpellDef { Name = "Spectral Storm", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f, IconItem = "TrophyDraugrElite",
                    CastAction = CastSpectralStorm, Describe = lvl => Loc.F("spell.spectral_storm.desc", "{0} vengeful spirits rain down ({1} spirit each, {2:0} m)", SpectralStormCount(), AdjSpectralStormDamage(lvl), SpectralStormRadius()) },
            };
            // Bonelord — the summon-heavy line.
            BonelordSpells = new[]
            {
                NecroSummonSkeleton,
                new SpellDef { Name = "Bone Armor", UnlockLevel = 10, Cooldown = 45f, StaminaCost = 30f, IconItem = "BoneFragments",
                    CastAction = CastBoneArmor, Describe = lvl => Loc.F("spell.bone_armor.desc", "Ancient bones armor you for {0:0} s", BoneArmorDuration()) },
                new SpellDef { Name = "Raise Horde", UnlockLevel = 20, Cooldown = 18f, StaminaCost = 45f, IconItem = "TrophySkeletonPoison", CastTime = 1f,
                    CastAction = CastRaiseHorde, Describe = lvl => Loc.F("spell.raise_horde.desc", "Instantly raise {0} skeletons (up to max {1})", RaiseHordeCount(), MaxSkeletons(lvl)) },
                new SpellDef { Name = "Army of the Dead", UnlockLevel = 35, Cooldown = 90f, StaminaCost = 80f, IconItem = "TrophyDraugrElite", CastTime = 2.5f,
                    CastAction = CastArmyOfTheDead, Describe = lvl => Loc.F("spell.army_of_the_dead.desc", "{0} skeletons rise for {1:0} s plus a spectral blast ({2} damage, 10 m)", ArmyCount(), ArmyLifetime, AdjSpectralDamage(lvl)) },
                new SpellDef { Name = "Bone Storm", UnlockLevel = 45, Cooldown = 40f, StaminaCost = 70f, IconItem = "TrophyDraugrElite", CastTime = 1f,
                    CastAction = CastBoneStorm, Describe = lvl => Loc.F("spell.bone_storm.desc", "A whirling storm of bone shards around you ({0} waves, {1} damage each, {2:0} m)", BoneStormWaves(), AdjBoneStormDamage(lvl), BoneStormRadius()) },
            };
            // Death Knight — the dark-knight chord (summons + spirit).
            DeathknightSpells = new[]
            {
                NecroSummonSkeleton,
                new SpellDef { Name = "Summon Revenant", UnlockLevel = 10, Cooldown = 12f, StaminaCost = 35f, IconItem = "TrophySkeletonPoison",
                    CastAction = CastSummonRevenant, Describe = lvl => Loc.F("spell.summon_revenant.desc", "Raise an ELITE skeleton with fearsome strength (max {0} minions)", MaxSkeletons(lvl)) },
                new SpellDef { Name = "Bone Armor", UnlockLevel = 20, Cooldown = 45f, StaminaCost = 30f, IconItem = "BoneFragments",
                    CastAction = CastBoneArmor, Describe = lvl => Loc.F("spell.bone_armor.desc", "Ancient bones armor you for {0:0} s", BoneArmorDuration()) },
                new SpellDef { Name = "Bone Pact", UnlockLevel = 35, Cooldown = 60f, StaminaCost = 40f, IconItem = "BoneFragments",
                    CastAction = CastBonePact, Describe = lvl => Loc.F("spell.bone_pact.desc", "Ancient bones armor you for {0:0} s while your minions are healed and enraged (+{1}% damage for {2:0} s)", BoneArmorDuration(), PactBonusPercent(), PactDuration()) },
                new SpellDef { Name = "Death Pact", UnlockLevel = 45, Cooldown = 45f, StaminaCost = 60f, IconItem = "TrophyDraugr",
                    CastAction = CastDeathPact, Describe = lvl => Loc.F("spell.death_pact.desc", "A pact of death erupts around you ({0} spirit, {1:0} m) healing your minions", AdjDeathPactDamage(lvl), DeathPactRadius()) + (TalentSystem.Has(LP, "dk_capstone") ? " and you" : "") },
            };

            // ---- Druid ----
            DruidRavenForm = new SpellDef { Name = "Raven Form", UnlockLevel = 1, Cooldown = 3f,
                StaminaCost = 10f, IconItem = "Feathers",
                CastAction = CastRavenForm,
                Describe = lvl => Loc.F("spell.raven_form.desc", "Take raven shape and fly from the ground (Jump/Space rise, Crouch/Ctrl dive; {0:0}/s stamina, {1:0}/s while encumbered). Cannot attack; cast again to land.", ShapeshiftSystem.RavenStaminaPerSecond, ShapeshiftSystem.RavenStaminaPerSecond * ShapeshiftSystem.RavenEncumberedStaminaMultiplier) };
            // Forest Blessing's radius comes from BlessingRadius(). Regrowth, Wind's Grace,
            // Forest's Embrace and Valkyrie's Blessing use the same helper, so changing it moves
            // the radius shown by all of them. Its duration comes from ForestBlessingDuration().
            // This opener shows only radius and duration; the eight-spell Druid and Thornweaver
            // entries also print an attack percent.
            DruidForestBlessingBase = new SpellDef { Name = "Forest Blessing", UnlockLevel = 1, Cooldown = 25f,
                StaminaCost = 25f, IconItem = "AncientSeed",
                CastAction = CastForestBlessing,
                Describe = lvl => Loc.F("spell.forest_blessing.desc", "The wild empowers allies within {0:0} m for {1:0} s", BlessingRadius(), ForestBlessingDuration()) };
            // Regrowth's heal is AdjRegrowthHeal(lvl) within BlessingRadius(). Thornweaver's Thorn
            // Sap runs the same CastRegrowth and shows the same heal beside a separate thorn
            // damage figure.
            DruidRegrowthBase = new SpellDef { Name = "Regrowth", UnlockLevel = 1, Cooldown = 12f,
                StaminaCost = 25f, IconItem = "Dandelion",
                CastAction = CastRegrowth,
                Describe = lvl => Loc.F("spell.regrowth.desc", "Life surges: you and allies within {0:0} m recover {1} HP", BlessingRadius(), AdjRegrowthHeal(lvl)) };
            // DruidWildBaseOnly holds Raven Form. Raven Form's text prints the encumbered drain as
            // RavenStaminaPerSecond times RavenEncumberedStaminaMultiplier: with values 5 and 2 it
            // would read 5/s normally and 10/s while encumbered, both through {0:0}.
            DruidWildBaseOnly = new[] { DruidRavenForm };
            // DruidWardenBaseOnly holds Forest Blessing alone, the opener shared by the Skald and
            // Beastmaster rosters.
            DruidWardenBaseOnly = new[] { DruidForestBlessingBase };
            // DruidRestoBaseOnly holds Regrowth alone, the opener shared by the Lifekeeper and
            // Grovekeeper rosters.
            DruidRestoBaseOnly = new[] { DruidRegrowthBase };
            // Werewolf and Werebear both open with Raven Form and gain a shape spell at level 10
            // whose text is fixed through Loc.T. Savage Rend prints RendTicks() under "s" after a
            // per-second figure, so the text treats each tick as one second: with 5 ticks it reads
            // "/s for 5 s". Blood Moon appends a clause about nearby allies only when LP has
            // ww_packlead.
            WerewolfSpells = new[]
            {
                DruidRavenForm,
                new SpellDef { Name = "Wolf Form", UnlockLevel = 10, Cooldown = 6f, StaminaCost = 15f,
                    IconItem = "TrophyWolf", CastAction = CastWolfForm,
                    Describe = lvl => Loc.T("spell.wolf_form.desc", "Take wolf shape: faster, fiercer claws. Cast again to revert.") },
                new SpellDef { Name = "Savage Pounce", UnlockLevel = 20, Cooldown = 9f, StaminaCost = 25f,
                    IconItem = "TrophyWolf", CastAction = CastSavagePounce,
                    Describe = lvl => Loc.F("spell.savage_pounce.desc", "Leap forward and rip ({0} slash, {1:0} m)", AdjSavagePounceDamage(lvl), SavagePounceRange()) },
                new SpellDef { Name = "Savage Rend", UnlockLevel = 35, Cooldown = 10f, StaminaCost = 30f,
                    IconItem = "Entrails", CastAction = CastSavageRend,
                    Describe = lvl => Loc.F("spell.savage_rend.desc", "Tear the foe ahead: {0} slash and bleeding ({1}/s for {2} s)", AdjSavageRendHit(lvl), AdjRendTick(lvl), RendTicks()) },
                new SpellDef { Name = "Blood Moon", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 50f,
                    IconItem = "TrophyWolf", CastAction = CastBloodMoon,
                    Describe = lvl => Loc.F("spell.blood_moon.desc", "The pack's fury: +{0}% attack for {1:0} s", BloodMoonAttack(), BloodMoonDuration()) + (TalentSystem.Has(LP, "ww_packlead") ? " (you and nearby allies)" : "") },
            };
            // Werebear's Maul shows MaulRadius() as an arc and Thunderous Roar shows RoarRadius()
            // as a radius, both in whole meters. Feral Charge prints FeralChargeRange() as its
            // distance. None of the Describe texts in this roster checks a talent, so they change
            // only with level and the helpers.
            WerebearSpells = new[]
            {
                DruidRavenForm,
                new SpellDef { Name = "Bear Form", UnlockLevel = 10, Cooldown = 6f, StaminaCost = 15f,
                    IconItem = "TrophyBoar", CastAction = CastBearForm,
                    Describe = lvl => Loc.T("spell.bear_form.desc", "Take bear shape: heavy, armored, crushing paws. Cast again to revert.") },
                new SpellDef { Name = "Maul", UnlockLevel = 20, Cooldown = 7f, StaminaCost = 25f,
                    IconItem = "SledgeStagbreaker", CastAction = CastMaul,
                    Describe = lvl => Loc.F("spell.maul.desc", "A sweeping paw ({0} blunt, {1:0} m arc, heavy knockback)", AdjMaulDamage(lvl), MaulRadius()) },
                new SpellDef { Name = "Thunderous Roar", UnlockLevel = 35, Cooldown = 18f, StaminaCost = 35f,
                    IconItem = "TrophyBoar", CastAction = CastThunderousRoar,
                    Describe = lvl => Loc.F("spell.thunderous_roar.desc", "A deafening roar ({0} blunt, {1:0} m) that staggers foes", AdjRoarDamage(lvl), RoarRadius()) },
                new SpellDef { Name = "Feral Charge", UnlockLevel = 45, Cooldown = 20f, StaminaCost = 45f,
                    IconItem = "SledgeStagbreaker", CastAction = CastFeralCharge,
                    Describe = lvl => Loc.F("spell.feral_charge.desc", "Charge forward, trampling foes ({0} blunt, {1:0} m)", AdjFeralChargeDamage(lvl), FeralChargeRange()) },
            };
            // Skald opens with Forest Blessing and continues with ally buffs. Nature's Fury uses
            // its own NatureFuryRadius() rather than BlessingRadius(), and War Song uses
            // WarSongRadius(). War Song fills four slots in order: radius, attack percent, flat
            // armor and duration. None of its figures takes the level.
            SkaldSpells = new[]
            {
                DruidForestBlessingBase,
                new SpellDef { Name = "Wind's Grace", UnlockLevel = 10, Cooldown = 30f, StaminaCost = 30f,
                    IconItem = "Feathers", CastAction = CastWindsGrace,
                    Describe = lvl => Loc.F("spell.wind_s_grace.desc", "The wind carries allies within {0:0} m: far lighter running for {1:0} s", BlessingRadius(), WindsGraceDuration()) },
                new SpellDef { Name = "Nature's Fury", UnlockLevel = 20, Cooldown = 30f, StaminaCost = 45f,
                    IconItem = "TrophyAbomination", CastAction = CastNaturesFury,
                    Describe = lvl => Loc.F("spell.nature_s_fury.desc", "Allies within {0:0} m deal +{1}% pierce and poison damage for {2:0} s", NatureFuryRadius(), NatureFuryAttack(), NatureFuryDuration()) },
                new SpellDef { Name = "Forest's Embrace", UnlockLevel = 35, Cooldown = 30f, StaminaCost = 50f,
                    IconItem = "Honey", CastAction = CastForestEmbrace,
                    Describe = lvl => Loc.F("spell.forest_s_embrace.desc", "The forest embraces allies within {0:0} m: {1} HP and fast regeneration for {2:0} s", BlessingRadius(), AdjEmbraceHeal(lvl), EmbraceDuration()) },
                new SpellDef { Name = "War Song", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 60f,
                    IconItem = "AncientSeed", CastAction = CastWarSong,
                    Describe = lvl => Loc.F("spell.war_song.desc", "A rallying anthem: allies within {0:0} m gain +{1}% attack and +{2} armor for {3:0} s", WarSongRadius(), WarSongAttack(), WarSongArmor(), WarSongDuration()) },
            };
            // Summon Wolf and Summon Bear both print MaxCompanions() as their maximum. Call of the
            // Wild shows WildPackCount() wolves lasting ArmyLifetime, the same lifetime value Army
            // of the Dead prints for its skeletons, and it has a CastTime of 2.
            BeastmasterSpells = new[]
            {
                DruidForestBlessingBase,
                new SpellDef { Name = "Summon Wolf", UnlockLevel = 10, Cooldown = 10f, StaminaCost = 30f,
                    IconItem = "TrophyWolf", CastAction = CastSummonWolf,
                    Describe = lvl => Loc.F("spell.summon_wolf.desc", "Call a wolf companion to fight for you (max {0})", MaxCompanions()) },
                new SpellDef { Name = "Summon Bear", UnlockLevel = 20, Cooldown = 14f, StaminaCost = 40f,
                    IconItem = "TrophyBoar", CastAction = CastSummonBear,
                    Describe = lvl => Loc.F("spell.summon_bear.desc", "Call a mighty bear companion: tough and fierce (max {0})", MaxCompanions()) },
                new SpellDef { Name = "Forest's Embrace", UnlockLevel = 35, Cooldown = 30f, StaminaCost = 50f,
                    IconItem = "Honey", CastAction = CastForestEmbrace,
                    Describe = lvl => Loc.F("spell.forest_s_embrace.desc", "The forest embraces allies within {0:0} m: {1} HP and fast regeneration for {2:0} s", BlessingRadius(), AdjEmbraceHeal(lvl), EmbraceDuration()) },
                new SpellDef { Name = "Call of the Wild", UnlockLevel = 45, Cooldown = 90f, StaminaCost = 80f,
                    IconItem = "TrophyWolf", CastTime = 2f, CastAction = CastCallOfTheWild,
                    Describe = lvl => Loc.F("spell.call_of_the_wild.desc", "A wild pack answers: {0} wolves rush to your side for {1:0} s", WildPackCount(), ArmyLifetime) },
            };
            // Lifekeeper's Healing Bloom prints a per-second heal inside a zone of BloomRadius()
            // for BloomDuration(). Tranquility fills four slots: radius, an immediate heal, a
            // per-second heal and duration. Wrath of Yggdrasil lists its heal first and its damage
            // second, the reverse of Thornweaver's Wrath of Yggdrasil text.
            LifekeeperSpells = new[]
            {
                DruidRegrowthBase,
                new SpellDef { Name = "Healing Bloom", UnlockLevel = 10, Cooldown = 30f, StaminaCost = 40f,
                    IconItem = "Raspberry", CastTime = 1.5f, CastAction = CastHealingBloom,
                    Describe = lvl => Loc.F("spell.healing_bloom.desc", "A meadow of healing flowers blooms ({0:0} m, {1:0} s): allies inside recover {2} HP per second", BloomRadius(), BloomDuration(), AdjBloomHeal(lvl)) },
                new SpellDef { Name = "Forest's Embrace", UnlockLevel = 20, Cooldown = 30f, StaminaCost = 50f,
                    IconItem = "Honey", CastAction = CastForestEmbrace,
                    Describe = lvl => Loc.F("spell.forest_s_embrace.desc", "The forest embraces allies within {0:0} m: {1} HP and fast regeneration for {2:0} s", BlessingRadius(), AdjEmbraceHeal(lvl), EmbraceDuration()) },
                new SpellDef { Name = "Wrath of Yggdrasil", UnlockLevel = 35, Cooldown = 75f, StaminaCost = 80f,
                    IconItem = "YggdrasilWood", CastTime = 2.5f, CastAction = CastWrathOfYggdrasil,
                    Describe = lvl => Loc.F("spell.wrath_of_yggdrasil.desc", "The World Tree answers: allies recover {0} HP and enemies take {1} pierce + poison", AdjYggdrasilHeal(lvl), AdjYggdrasilDamage(lvl)) },
                new SpellDef { Name = "Tranquility", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 70f,
                    IconItem = "Honey", CastTime = 1f, CastAction = CastTranquility,
                    Describe = lvl => Loc.F("spell.tranquility.desc", "A field of serenity ({0:0} m): {1} HP now, then {2} HP/s for {3:0} s", TranquilityRadius(), AdjTranquilityBurst(lvl), AdjTranquilityTick(lvl), TranquilityDuration()) },
            };
            // Grovekeeper mixes healing and control. Grasping Roots shows pierce-plus-poison
            // damage and RootsRadius(). Barkward prints BarkwardRadius(), BarkwardArmor() and
            // BarkwardDuration(), and appends " and steady regeneration" only when LP has
            // gk_capstone.
            GrovekeeperSpells = new[]
            {
                DruidRegrowthBase,
                new SpellDef { Name = "Healing Bloom", UnlockLevel = 10, Cooldown = 30f, StaminaCost = 40f,
                    IconItem = "Raspberry", CastTime = 1.5f, CastAction = CastHealingBloom,
                    Describe = lvl => Loc.F("spell.healing_bloom.desc", "A meadow of healing flowers blooms ({0:0} m, {1:0} s): allies inside recover {2} HP per second", BloomRadius(), BloomDuration(), AdjBloomHeal(lvl)) },
                new SpellDef { Name = "Grasping Roots", UnlockLevel = 20, Cooldown = 15f, StaminaCost = 35f,
                    IconItem = "Root", CastAction = CastGraspingRoots,
                    Describe = lvl => Loc.F("spell.grasping_roots.desc", "Roots erupt from the earth ({0} pierce + poison, {1:0} m) and hurl enemies away", AdjRootsDamage(lvl), RootsRadius()) },
                new SpellDef { Name = "Wind's Grace", UnlockLevel = 35, Cooldown = 30f, StaminaCost = 30f,
                    IconItem = "Feathers", CastAction = CastWindsGrace,
                    Describe = lvl => Loc.F("spell.wind_s_grace.desc", "The wind carries allies within {0:0} m: far lighter running for {1:0} s", BlessingRadius(), WindsGraceDuration()) },
                new SpellDef { Name = "Barkward", UnlockLevel = 45, Cooldown = 45f, StaminaCost = 50f,
                    IconItem = "TrollHide", CastAction = CastBarkward,
                    Describe = lvl => Loc.F("spell.barkward.desc", "Living bark shields allies within {0:0} m: +{1} armor for {2:0} s", BarkwardRadius(), BarkwardArmor(), BarkwardDuration()) + (TalentSystem.Has(LP, "gk_capstone") ? " and steady regeneration" : "") },
            };

            // ---- Einherjar roster: storm, spear and Valhalla chords ----
            EinherThunderbolt = new SpellDef { Name = "Thunderbolt", UnlockLevel = 1, Cooldown = 5f, StaminaCost = 20f,
                IconItem = "StaffLightning", CastAction = CastThunderbolt,
                Describe = lvl => Loc.F("spell.thunderbolt.desc", "Hurl a bolt of Thor's lightning ({0} lightning)", AdjThunderboltDamage(lvl)) + (TalentSystem.Has(LP, "sto_notable") || TalentSystem.Has(LP, "thu_capstone") ? ", chaining to a nearby foe" : "") };
            // Spear of the Gods splits one hit into two figures. The pierce part comes from
            // AdjGodSpearPierce(lvl), and the lightning part passes GodSpearLightning(lvl) through
            // Adj with the tag "lightning". The two halves are adjusted through different calls.
            EinherSpearBase = new SpellDef { Name = "Spear of the Gods", UnlockLevel = 1, Cooldown = 6f, StaminaCost = 20f,
                IconItem = "SpearBronze", CastAction = CastSpearOfTheGods,
                Describe = lvl => Loc.F("spell.spear_of_the_gods.desc", "Hurl a radiant spear ({0} pierce + {1} lightning)", AdjGodSpearPierce(lvl), Adj(GodSpearLightning(lvl), "lightning")) };
            // Valkyrie's Blessing prints "+15% damage" as literal text, with radius and duration
            // from BlessingRadius() and BlessingDuration(). Its CastAction is CastBattleBlessing,
            // the same cast used by Battle Blessing in the Spearmaster and Valkyrie Knight
            // rosters.
            EinherValkyrieBase = new SpellDef { Name = "Valkyrie's Blessing", UnlockLevel = 1, Cooldown = 30f, StaminaCost = 30f,
                IconItem = "TrophyValkyrie", CastAction = CastBattleBlessing,
                Describe = lvl => Loc.F("spell.valkyrie_s_blessing.desc", "Bless allies within {0:0} m: +15% damage and swift stamina for {1:0} s", BlessingRadius(), BlessingDuration()) };
            // EinherStormBaseOnly holds Thunderbolt, whose Describe appends the chaining clause
            // when LP has either sto_notable or thu_capstone.
            EinherStormBaseOnly = new[] { EinherThunderbolt };
            // EinherSpearBaseOnly holds Spear of the Gods alone, the opener of Spearmaster and
            // Valkyrie Knight.
            EinherSpearBaseOnly = new[] { EinherSpearBase };
            // EinherValhallaBaseOnly holds Valkyrie's Blessing alone, the opener of Valkyrie and
            // Herald.
            EinherValhallaBaseOnly = new[] { EinherValkyrieBase };

            // Judgement's first slot is JudgementBoltsText(), a text value, so the phrase before
            // "of Thor" comes from that helper rather than a number. Sky Dive prints
            // SkyDiveRadius(). Ragnarök prints damage, RagnarokRadius() and RagnarokBolts().
            // Judgement and Ragnarök carry cast times of 1.5 and 2.5.
            ThundererSpells = new[]
            {
                EinherThunderbolt,
                new SpellDef { Name = "Judgement", UnlockLevel = 10, Cooldown = 14f, StaminaCost = 35f, IconItem = "Thunderstone", CastTime = 1.5f,
                    CastAction = CastJudgement, Describe = lvl => Loc.F("spell.judgement.desc", "{0} of Thor strike where you aim ({1} damage, {2:0} m)", JudgementBoltsText(), AdjJudgementDamage(lvl), JudgementRadius()) },
                new SpellDef { Name = "Sky Dive", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 25f, IconItem = "Feathers",
                    CastAction = CastSkyDive, Describe = lvl => Loc.F("spell.sky_dive.desc", "Leap from the sky and crash down ({0} damage, {1:0} m)", AdjSkyDiveDamage(lvl), SkyDiveRadius()) },
                new SpellDef { Name = "Thunderclap", UnlockLevel = 35, Cooldown = 14f, StaminaCost = 40f, IconItem = "StaffLightning",
                    CastAction = CastThunderclap, Describe = lvl => Loc.F("spell.thunderclap.desc", "A burst of lightning around you ({0} lightning, {1:0} m)", AdjThunderclapDamage(lvl), ThunderclapRadius()) },
                new SpellDef { Name = "Ragnarök", UnlockLevel = 45, Cooldown = 75f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 2.5f,
                    CastAction = CastRagnarok, Describe = lvl => Loc.F("spell.ragnarok.desc", "Ascend and crash down ({0} damage, {1:0} m), then {2} bolts chain across your foes", AdjRagnarokDamage(lvl), RagnarokRadius(), RagnarokBolts()) },
            };
            // Stormherald shares Thunderbolt and Judgement with Thunderer. Thunderstorm adds a
            // field of ThunderstormRadius() lasting ThunderstormDuration() with a level-adjusted
            // lightning tick and a CastTime of 1. Aegis of Valhalla's text shows only
            // AegisDuration().
            StormheraldSpells = new[]
            {
                EinherThunderbolt,
                new SpellDef { Name = "Judgement", UnlockLevel = 10, Cooldown = 14f, StaminaCost = 35f, IconItem = "Thunderstone", CastTime = 1.5f,
                    CastAction = CastJudgement, Describe = lvl => Loc.F("spell.judgement.desc", "{0} of Thor strike where you aim ({1} damage, {2:0} m)", JudgementBoltsText(), AdjJudgementDamage(lvl), JudgementRadius()) },
                new SpellDef { Name = "Thunderstorm", UnlockLevel = 20, Cooldown = 24f, StaminaCost = 50f, IconItem = "Thunderstone", CastTime = 1f,
                    CastAction = CastThunderstorm, Describe = lvl => Loc.F("spell.thunderstorm.desc", "A raging storm field ({0:0} m, {1:0} s, {2} lightning/s)", ThunderstormRadius(), ThunderstormDuration(), AdjThunderstormTick(lvl)) },
                new SpellDef { Name = "Aegis of Valhalla", UnlockLevel = 35, Cooldown = 60f, StaminaCost = 35f, IconItem = "ShieldSilver",
                    CastAction = CastAegis, Describe = lvl => Loc.F("spell.aegis_of_valhalla.desc", "Divine shield for {0:0} s and a pulse that repels nearby enemies", AegisDuration()) },
                new SpellDef { Name = "Ragnarök", UnlockLevel = 45, Cooldown = 75f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 2.5f,
                    CastAction = CastRagnarok, Describe = lvl => Loc.F("spell.ragnarok.desc", "Ascend and crash down ({0} damage, {1:0} m), then {2} bolts chain across your foes", AdjRagnarokDamage(lvl), RagnarokRadius(), RagnarokBolts()) },
            };
            // Spearmaster's Spear Volley prints VolleyCount() spears at AdjVolleyDamage(lvl) each.
            // Battle Blessing prints BlessingAttack() as its percent, where the Valkyrie's
            // Blessing opener writes 15 literally. Skyfall Spears prints SkyfallCount() spears and
            // has a CastTime of 1.5.
            SpearmasterSpells = new[]
            {
                EinherSpearBase,
                new SpellDef { Name = "Spear Volley", UnlockLevel = 10, Cooldown = 12f, StaminaCost = 40f, IconItem = "SpearChitin",
                    CastAction = CastSpearVolley, Describe = lvl => Loc.F("spell.spear_volley.desc", "Fan of {0} radiant spears ({1} damage each)", VolleyCount(), AdjVolleyDamage(lvl)) },
                new SpellDef { Name = "Sky Dive", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 25f, IconItem = "Feathers",
                    CastAction = CastSkyDive, Describe = lvl => Loc.F("spell.sky_dive.desc", "Leap from the sky and crash down ({0} damage, {1:0} m)", AdjSkyDiveDamage(lvl), SkyDiveRadius()) },
                new SpellDef { Name = "Battle Blessing", UnlockLevel = 35, Cooldown = 30f, StaminaCost = 25f, IconItem = "MeadStaminaMedium",
                    CastAction = CastBattleBlessing, Describe = lvl => Loc.F("spell.battle_blessing.desc", "+{0}% damage, swift stamina and cheap attacks for {1:0} s", BlessingAttack(), BlessingDuration()) },
                new SpellDef { Name = "Skyfall Spears", UnlockLevel = 45, Cooldown = 30f, StaminaCost = 60f, IconItem = "SpearChitin", CastTime = 1.5f,
                    CastAction = CastSkyfallSpears, Describe = lvl => Loc.F("spell.skyfall_spears.desc", "{0} divine spears rain down ({1} pierce each)", SkyfallCount(), AdjSkyfallDamage(lvl)) },
            };
            // Valkyrie Knight reorders spells found in the Thunderer and Spearmaster rosters. Sky
            // Dive unlocks at 10, Battle Blessing at 20 and Judgement at 35, each with the same
            // cooldown, cost and Describe as its other copies.
            ValkyrieKnightSpells = new[]
            {
                EinherSpearBase,
                new SpellDef { Name = "Sky Dive", UnlockLevel = 10, Cooldown = 10f, StaminaCost = 25f, IconItem = "Feathers",
                    CastAction = CastSkyDive, Describe = lvl => Loc.F("spell.sky_dive.desc", "Leap from the sky and crash down ({0} damage, {1:0} m)", AdjSkyDiveDamage(lvl), SkyDiveRadius()) },
                new SpellDef { Name = "Battle Blessing", UnlockLevel = 20, Cooldown = 30f, StaminaCost = 25f, IconItem = "MeadStaminaMedium",
                    CastAction = CastBattleBlessing, Describe = lvl => Loc.F("spell.battle_blessing.desc", "+{0}% damage, swift stamina and cheap attacks for {1:0} s", BlessingAttack(), BlessingDuration()) },
                new SpellDef { Name = "Judgement", UnlockLevel = 35, Cooldown = 14f, StaminaCost = 35f, IconItem = "Thunderstone", CastTime = 1.5f,
                    CastAction = CastJudgement, Describe = lvl => Loc.F("spell.judgement.desc", "{0} of Thor strike where you aim ({1} damage, {2:0} m)", JudgementBoltsText(), AdjJudgementDamage(lvl), JudgementRadius()) },
                new SpellDef { Name = "Ragnarök", UnlockLevel = 45, Cooldown = 75f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 2.5f,
                    CastAction = CastRagnarok, Describe = lvl => Loc.F("spell.ragnarok.desc", "Ascend and crash down ({0} damage, {1:0} m), then {2} bolts chain across your foes", AdjRagnarokDamage(lvl), RagnarokRadius(), RagnarokBolts()) },
            };
            // Aegis of the Host and Honor Guard both print ValkyrieRadius(). Honor Guard runs
            // CastCallTheFallen and shows SpiritCap(), the cap Herald's Call the Fallen also
            // prints. Valhalla's Grace fills three slots: GraceRadius(), a level-adjusted heal and
            // GraceDuration().
            ValkyrieSpells = new[]
            {
                EinherValkyrieBase,
                new SpellDef { Name = "Aegis of the Host", UnlockLevel = 10, Cooldown = 60f, StaminaCost = 35f, IconItem = "ShieldSilver",
                    CastAction = CastAegis, Describe = lvl => Loc.F("spell.aegis_of_the_host.desc", "Divine shield for {0:0} s: allies within {1:0} m are protected AND empowered", AegisDuration(), ValkyrieRadius()) },
                new SpellDef { Name = "Honor Guard", UnlockLevel = 20, Cooldown = 20f, StaminaCost = 50f, IconItem = "TrophyWraith",
                    CastAction = CastCallTheFallen, Describe = lvl => Loc.F("spell.honor_guard.desc", "Summon honored spirits (max {0}) whose presence invigorates allies within {1:0} m", SpiritCap(), ValkyrieRadius()) },
                new SpellDef { Name = "Valhalla's Grace", UnlockLevel = 35, Cooldown = 30f, StaminaCost = 50f, IconItem = "MeadHealthMedium",
                    CastAction = CastValhallaGrace, Describe = lvl => Loc.F("spell.valhalla_s_grace.desc", "The Valkyries mend the host within {0:0} m: {1} HP and fast regeneration for {2:0} s", GraceRadius(), AdjGraceHeal(lvl), GraceDuration()) },
                new SpellDef { Name = "Ragnarök", UnlockLevel = 45, Cooldown = 75f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 2.5f,
                    CastAction = CastRagnarok, Describe = lvl => Loc.F("spell.ragnarok.desc", "Ascend and crash down ({0} damage, {1:0} m), then {2} bolts chain across your foes", AdjRagnarokDamage(lvl), RagnarokRadius(), RagnarokBolts()) },
            };
            // Herald's Soul Spear appends a piercing clause only when LP has her_notable. Wail of
            // the Fallen prints SoulWailRadius(). Legion of Valhalla prints HeraldLegionCount()
            // warriors lasting HeraldLegionLifetime(), separate from the Necromancer's
            // ArmyLifetime.
            HeraldSpells = new[]
            {
                EinherValkyrieBase,
                new SpellDef { Name = "Call the Fallen", UnlockLevel = 10, Cooldown = 20f, StaminaCost = 50f, IconItem = "TrophyWraith",
                    CastAction = CastCallTheFallen, Describe = lvl => Loc.F("spell.call_the_fallen.desc", "Summon fallen warriors that fight for you (max {0})", SpiritCap()) },
                new SpellDef { Name = "Soul Spear", UnlockLevel = 20, Cooldown = 6f, StaminaCost = 25f, IconItem = "SpearChitin",
                    CastAction = CastSoulSpear, Describe = lvl => Loc.F("spell.soul_spear.desc", "Hurl a spear of souls ({0} spirit)", AdjSoulSpearDamage(lvl)) + (TalentSystem.Has(LP, "her_notable") ? ", piercing through foes" : "") },
                new SpellDef { Name = "Wail of the Fallen", UnlockLevel = 35, Cooldown = 14f, StaminaCost = 40f, IconItem = "TrophyWraith",
                    CastAction = CastWailOfTheFallen, Describe = lvl => Loc.F("spell.wail_of_the_fallen.desc", "A wail of the dead erupts around you ({0} spirit, {1:0} m)", AdjSoulWailDamage(lvl), SoulWailRadius()) },
                new SpellDef { Name = "Legion of Valhalla", UnlockLevel = 45, Cooldown = 90f, StaminaCost = 80f, IconItem = "TrophyDraugrElite", CastTime = 2f,
                    CastAction = CastLegionOfValhalla, Describe = lvl => Loc.F("spell.legion_of_valhalla.desc", "{0} spirit warriors rise for {1:0} s to fight at your side", HeraldLegionCount(), HeraldLegionLifetime()) },
            };
            // EinherjarSpells is an eight-slot roster at levels 10 through 80. Some of its texts
            // carry literal figures where the path rosters call helpers: Sky Dive's "5 m", Battle
            // Blessing's "+15%" and Ragnarök's "12 m" against SkyDiveRadius(), BlessingAttack()
            // and RagnarokRadius(). So Ragnarök here has only two slots, damage and bolts. Spear
            // of the Gods uses the ".desc.damage" key and Judgement uses ".desc.single".
            EinherjarSpells = new[]
            {
                new SpellDef { Name = "Spear of the Gods", UnlockLevel = 10, Cooldown = 6f, StaminaCost = 20f, IconItem = "SpearBronze",
                    CastAction = CastSpearOfTheGods, Describe = lvl => Loc.F("spell.spear_of_the_gods.desc.damage", "Hurl a radiant spear ({0} pierce + {1} lightning damage)", AdjGodSpearPierce(lvl), Adj(GodSpearLightning(lvl), "lightning")) },
                new SpellDef { Name = "Sky Dive", UnlockLevel = 20, Cooldown = 10f, StaminaCost = 25f, IconItem = "Feathers",
                    CastAction = CastSkyDive, Describe = lvl => Loc.F("spell.sky_dive.desc", "Leap forward from the sky and crash down ({0} damage, 5 m)", AdjSkyDiveDamage(lvl)) },
                new SpellDef { Name = "Battle Blessing", UnlockLevel = 30, Cooldown = 30f, StaminaCost = 25f, IconItem = "MeadStaminaMedium",
                    CastAction = CastBattleBlessing, Describe = lvl => Loc.F("spell.battle_blessing.desc", "+15% damage, swift stamina and cheap attacks for {0:0} s", BlessingDuration()) },
                new SpellDef { Name = "Judgement", UnlockLevel = 40, Cooldown = 14f, StaminaCost = 35f, IconItem = "Thunderstone", CastTime = 1.5f,
                    CastAction = CastJudgement, Describe = lvl => Loc.F("spell.judgement.desc.single", "{0} of Thor strikes where you aim ({1} damage, {2:0} m)", JudgementBoltsText(), AdjJudgementDamage(lvl), JudgementRadius()) },
                new SpellDef { Name = "Spear Volley", UnlockLevel = 50, Cooldown = 12f, StaminaCost = 40f, IconItem = "SpearChitin",
                    CastAction = CastSpearVolley, Describe = lvl => Loc.F("spell.spear_volley.desc", "Fan of {0} radiant spears ({1} damage each)", VolleyCount(), AdjVolleyDamage(lvl)) },
                new SpellDef { Name = "Aegis of Valhalla", UnlockLevel = 60, Cooldown = 60f, StaminaCost = 35f, IconItem = "ShieldSilver",
                    CastAction = CastAegis, Describe = lvl => Loc.F("spell.aegis_of_valhalla.desc", "Divine shield for {0:0} s and a pulse that repels nearby enemies", AegisDuration()) },
                new SpellDef { Name = "Call the Fallen", UnlockLevel = 70, Cooldown = 20f, StaminaCost = 50f, IconItem = "TrophyWraith",
                    CastAction = CastCallTheFallen, Describe = lvl => Loc.F("spell.call_the_fallen.desc", "Summon fallen warriors that fight for you (max {0})", SpiritCap()) },
                new SpellDef { Name = "Ragnarök", UnlockLevel = 80, Cooldown = 75f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 2.5f,
                    CastAction = CastRagnarok, Describe = lvl => Loc.F("spell.ragnarok.desc", "Ascend and crash down ({0} damage, 12 m), then {1} bolts chain across your foes", AdjRagnarokDamage(lvl), RagnarokBolts()) },
            };
            // ChosenSpells computes its ally radii inline: 8f + ValkyrieReachBonus(LP) for
            // Valkyrie's Blessing and Aegis of the Host, and 6f + ValkyrieReachBonus(LP) for Honor
            // Guard. With a bonus of 2 those texts show 10 m and 8 m. Spear of the Gods costs 8
            // cooldown and 25 stamina here against 6 and 20 in EinherjarSpells, and Sky Dive has
            // cooldown 12 against 10.
            ChosenSpells = new[]
            {
                new SpellDef { Name = "Spear of the Gods", UnlockLevel = 10, Cooldown = 8f, StaminaCost = 25f, IconItem = "SpearBronze",
                    CastAction = CastSpearOfTheGods, Describe = lvl => Loc.F("spell.spear_of_the_gods.desc", "Hurl a radiant spear ({0} pierce + {1} lightning)", AdjGodSpearPierce(lvl), Adj(GodSpearLightning(lvl), "lightning")) },
                new SpellDef { Name = "Sky Dive", UnlockLevel = 20, Cooldown = 12f, StaminaCost = 25f, IconItem = "Feathers",
                    CastAction = CastSkyDive, Describe = lvl => Loc.F("spell.sky_dive.desc", "Leap from the sky and crash down ({0} damage, 5 m)", AdjSkyDiveDamage(lvl)) },
                new SpellDef { Name = "Valkyrie's Blessing", UnlockLevel = 30, Cooldown = 30f, StaminaCost = 30f, IconItem = "TrophyValkyrie",
                    CastAction = CastBattleBlessing, Describe = lvl => Loc.F("spell.valkyrie_s_blessing.desc", "Bless yourself and allies within {0:0} m: +15% damage, swift stamina and cheap attacks for {1:0} s", 8f + ValkyrieReachBonus(LP), BlessingDuration()) },
                new SpellDef { Name = "Judgement", UnlockLevel = 40, Cooldown = 14f, StaminaCost = 35f, IconItem = "Thunderstone", CastTime = 1.5f,
                    CastAction = CastJudgement, Describe = lvl => Loc.F("spell.judgement.desc.single", "{0} of Thor strikes where you aim ({1} damage, {2:0} m)", JudgementBoltsText(), AdjJudgementDamage(lvl), JudgementRadius()) },
                new SpellDef { Name = "Spear Volley", UnlockLevel = 50, Cooldown = 12f, StaminaCost = 40f, IconItem = "SpearChitin",
                    CastAction = CastSpearVolley, Describe = lvl => Loc.F("spell.spear_volley.desc", "Fan of {0} radiant spears ({1} damage each)", VolleyCount(), AdjVolleyDamage(lvl)) },
                new SpellDef { Name = "Aegis of the Host", UnlockLevel = 60, Cooldown = 60f, StaminaCost = 35f, IconItem = "ShieldSilver",
                    CastAction = CastAegis, Describe = lvl => Loc.F("spell.aegis_of_the_host.desc", "Divine shield for {0:0} s: allies within {1:0} m are protected AND empowered", AegisDuration(), 8f + ValkyrieReachBonus(LP)) },
                new SpellDef { Name = "Honor Guard", UnlockLevel = 70, Cooldown = 20f, StaminaCost = 50f, IconItem = "TrophyWraith",
                    CastAction = CastCallTheFallen, Describe = lvl => Loc.F("spell.honor_guard.desc", "Summon honored spirits (max {0}) — their presence invigorates allies within {1:0} m", SpiritCap(), 6f + ValkyrieReachBonus(LP)) },
                new SpellDef { Name = "Ragnarök", UnlockLevel = 80, Cooldown = 75f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 2.5f,
                    CastAction = CastRagnarok, Describe = lvl => Loc.F("spell.ragnarok.desc", "Ascend and crash down ({0} damage, 12 m), then {1} bolts chain across your foes", AdjRagnarokDamage(lvl), RagnarokBolts()) },
            };

            // ---- Guardian roster ----
            GuardianSpells = new[]
            {
                new SpellDef { Name = "Shield Bash", UnlockLevel = 10, Cooldown = 6f, StaminaCost = 15f, IconItem = "ShieldBanded",
                    CastAction = CastShieldBash, Describe = lvl => Loc.F("spell.shield_bash.desc", "Slam your shield forward ({0} damage) and force the foes you hit to face YOU", AdjBashDamage(lvl)) },
                new SpellDef { Name = "Challenge", UnlockLevel = 20, Cooldown = 14f, StaminaCost = 20f, IconItem = "ShieldWood",
                    CastAction = CastChallenge, Describe = lvl => Loc.F("spell.challenge.desc", "Every enemy within {0:0} m turns on you; your defiance grants bonus armor for 8 s", ChallengeRadius()) },
                new SpellDef { Name = "Shield Wall", UnlockLevel = 30, Cooldown = 60f, StaminaCost = 40f, IconItem = "ShieldIronTower",
                    CastAction = CastShieldWall, Describe = lvl => Loc.F("spell.shield_wall.desc", "Skjaldborg! A golden dome ({0:0} m, {1:0} s): armors allies inside, shatters projectiles, repels enemies", ShieldWallRadius(), ShieldWallDuration()) },
                new SpellDef { Name = "Guardian's Leap", UnlockLevel = 40, Cooldown = 12f, StaminaCost = 25f, IconItem = "ShieldBronzeBuckler",
                    CastAction = CastGuardianLeap, Describe = lvl => Loc.F("spell.guardian_s_leap.desc", "Leap to your fellows ({0} damage on landing) and shield allies around you for {1:0} s", AdjLeapDamage(lvl), RampartDuration()) },
                new SpellDef { Name = "Iron Bulwark", UnlockLevel = 50, Cooldown = 45f, StaminaCost = 30f, IconItem = "ArmorPaddedCuirass",
                    CastAction = CastIronBulwark, Describe = lvl => Loc.F("spell.iron_bulwark.desc", "Become an unmovable wall for {0:0} s", BulwarkDuration()) },
                new SpellDef { Name = "Ground Slam", UnlockLevel = 60, Cooldown = 18f, StaminaCost = 35f, IconItem = "SledgeIron",
                    CastAction = CastGroundSlam, Describe = lvl => Loc.F("spell.ground_slam.desc", "Shake the earth ({0} damage, {1:0} m) and taunt every enemy you hit", AdjStompDamage(lvl), StompRadius()) },
                new SpellDef { Name = "Living Fortress", UnlockLevel = 70, Cooldown = 45f, StaminaCost = 35f, IconItem = "ShieldSerpentscale",
                    CastAction = CastLivingFortress, Describe = lvl => Loc.F("spell.living_fortress.desc", "Immense armor for {0:0} s while your presence keeps taunting nearby enemies", FortressDuration()) },
                new SpellDef { Name = "Gjallarhorn", UnlockLevel = 80, Cooldown = 75f, StaminaCost = 80f, IconItem = "TankardOdin",
                    CastAction = CastGjallarhorn, Describe = lvl => Loc.F("spell.gjallarhorn.desc", "Sound Heimdall's horn: {0} damage and a mighty blast ({1:0} m), while allies gain your rampart", AdjHornDamage(lvl), HornRadius()) },
            };
            // DruidSpells is an eight-slot roster at levels 10 through 80. Forest Blessing's
            // attack slot is chosen at describe time: 25 when LP has dru_inspiring, otherwise 15,
            // passed as an int into {1}. Regrowth, Forest Blessing, Wind's Grace and Forest's
            // Embrace all print BlessingRadius() as their reach.
            DruidSpells = new[]
            {
                new SpellDef { Name = "Regrowth", UnlockLevel = 10, Cooldown = 12f, StaminaCost = 25f, IconItem = "Dandelion",
                    CastAction = CastRegrowth, Describe = lvl => Loc.F("spell.regrowth.desc", "Life surges anew: you and allies within {0:0} m recover {1} HP", BlessingRadius(), AdjRegrowthHeal(lvl)) },
                new SpellDef { Name = "Thorn Burst", UnlockLevel = 20, Cooldown = 6f, StaminaCost = 15f, IconItem = "Thistle",
                    CastAction = CastThornBurst, Describe = lvl => Loc.F("spell.thorn_burst.desc", "A burst of thorns erupts in front of you ({0} pierce damage)", AdjThornDamage(lvl)) },
                new SpellDef { Name = "Forest Blessing", UnlockLevel = 30, Cooldown = 25f, StaminaCost = 25f, IconItem = "AncientSeed",
                    CastAction = CastForestBlessing, Describe = lvl => Loc.F("spell.forest_blessing.desc", "The wild empowers allies within {0:0} m: +{1}% attack and swift stamina for {2:0} s", BlessingRadius(), TalentSystem.Has(LP, "dru_inspiring") ? 25 : 15, ForestBlessingDuration()) },
                new SpellDef { Name = "Healing Bloom", UnlockLevel = 40, Cooldown = 30f, StaminaCost = 40f, IconItem = "Raspberry", CastTime = 1.5f,
                    CastAction = CastHealingBloom, Describe = lvl => Loc.F("spell.healing_bloom.desc", "A meadow of healing flowers blooms ({0:0} m, {1:0} s): allies standing inside recover {2} HP per second", BloomRadius(), BloomDuration(), AdjBloomHeal(lvl)) },
                new SpellDef { Name = "Wind's Grace", UnlockLevel = 50, Cooldown = 30f, StaminaCost = 30f, IconItem = "Feathers",
                    CastAction = CastWindsGrace, Describe = lvl => Loc.F("spell.wind_s_grace.desc", "The wind carries allies within {0:0} m: far lighter running for {1:0} s", BlessingRadius(), WindsGraceDuration()) },
                new SpellDef { Name = "Grasping Roots", UnlockLevel = 60, Cooldown = 15f, StaminaCost = 35f, IconItem = "Root",
                    CastAction = CastGraspingRoots, Describe = lvl => Loc.F("spell.grasping_roots.desc", "Roots erupt from the earth ({0} pierce + poison damage, {1:0} m) and hurl enemies away", AdjRootsDamage(lvl), RootsRadius()) },
                new SpellDef { Name = "Forest's Embrace", UnlockLevel = 70, Cooldown = 30f, StaminaCost = 50f, IconItem = "Honey",
                    CastAction = CastForestEmbrace, Describe = lvl => Loc.F("spell.forest_s_embrace.desc", "The forest embraces allies within {0:0} m: {1} HP recovered and fast regeneration for {2:0} s", BlessingRadius(), AdjEmbraceHeal(lvl), EmbraceDuration()) },
                new SpellDef { Name = "Wrath of Yggdrasil", UnlockLevel = 80, Cooldown = 75f, StaminaCost = 80f, IconItem = "YggdrasilWood", CastTime = 2.5f,
                    CastAction = CastWrathOfYggdrasil, Describe = lvl => Loc.F("spell.wrath_of_yggdrasil.desc", "The World Tree answers: allies recover {0} HP and gain its blessing, enemies take {1} pierce + poison damage from the erupting roots", AdjYggdrasilHeal(lvl), AdjYggdrasilDamage(lvl)) },
            };
            // In VanguardSpells, Assault Leap, Rupture and Battle Plates end their format text
            // with a slot filled either by a Loc.T fragment or by string.Empty. Without
            // vg_leapfrenzy, for example, the Assault Leap text ends right after "(N damage on
            // landing)". Battle Frenzy picks 25 or 15 with vg_frenzyfort. Most entries reuse
            // Guardian casts: CastShieldBash, CastGuardianLeap, CastGroundSlam, CastIronBulwark,
            // CastLivingFortress and CastGjallarhorn.
            VanguardSpells = new[]
            {
                new SpellDef { Name = "Skull Crusher", UnlockLevel = 10, Cooldown = 6f, StaminaCost = 15f, IconItem = "MaceBronze",
                    CastAction = CastShieldBash, Describe = lvl => Loc.F("spell.skull_crusher.desc", "A merciless shield slam ({0} damage, huge knockback)", AdjBashDamage(lvl)) },
                new SpellDef { Name = "Shattering Shout", UnlockLevel = 20, Cooldown = 8f, StaminaCost = 20f, IconItem = "Club",
                    CastAction = CastShatteringShout, Describe = lvl => Loc.F("spell.shattering_shout.desc", "A shout that shatters bone ({0} damage in a 6 m wave of force)", AdjShoutDamage(lvl)) },
                new SpellDef { Name = "Assault Leap", UnlockLevel = 30, Cooldown = 12f, StaminaCost = 25f, IconItem = "ShieldBronzeBuckler",
                    CastAction = CastGuardianLeap, Describe = lvl => Loc.F("spell.guardian_s_leap.desc", "Leap into the fray ({0} damage on landing){1}", AdjLeapDamage(lvl), TalentSystem.Has(LP, "vg_leapfrenzy") ? Loc.T("spell.guardian_s_leap.desc.frenzy", " and fuel your frenzy (+15% attack)") : string.Empty) },
                new SpellDef { Name = "Rupture", UnlockLevel = 40, Cooldown = 18f, StaminaCost = 35f, IconItem = "SledgeIron",
                    CastAction = CastGroundSlam, Describe = lvl => Loc.F("spell.ground_slam.desc", "Tear the earth open ({0} damage, {1:0} m){2}", AdjStompDamage(lvl), StompRadius(), TalentSystem.Has(LP, "vg_aftershock") ? Loc.T("spell.ground_slam.desc.aftershock", " - strikes twice") : string.Empty) },
                new SpellDef { Name = "Battle Plates", UnlockLevel = 50, Cooldown = 45f, StaminaCost = 30f, IconItem = "ArmorPaddedCuirass",
                    CastAction = CastIronBulwark, Describe = lvl => Loc.F("spell.battle_plates.desc", "War plates for {0:0} s{1}", BulwarkDuration(), TalentSystem.Has(LP, "vg_berserkplate") ? Loc.T("spell.battle_plates.desc.berserk", ", fueling your attacks (+10%)") : string.Empty) },
                new SpellDef { Name = "Shield Storm", UnlockLevel = 60, Cooldown = 20f, StaminaCost = 40f, IconItem = "ShieldIronSquare",
                    CastAction = CastShieldStorm, Describe = lvl => Loc.F("spell.shield_storm.desc", "Spin with your shield out for 2 s ({0} damage per hit, 4 m)", AdjStormTickDamage(lvl)) },
                new SpellDef { Name = "Battle Frenzy", UnlockLevel = 70, Cooldown = 45f, StaminaCost = 35f, IconItem = "TrophyFenring",
                    CastAction = CastLivingFortress, Describe = lvl => Loc.F("spell.living_fortress.desc", "Immense armor and battle frenzy (+{0}% attack) for {1:0} s", TalentSystem.Has(LP, "vg_frenzyfort") ? 25 : 15, FortressDuration()) },
                new SpellDef { Name = "Horn of War", UnlockLevel = 80, Cooldown = 75f, StaminaCost = 80f, IconItem = "TankardOdin",
                    CastAction = CastGjallarhorn, Describe = lvl => Loc.F("spell.horn_of_war.desc", "A devastating war blast ({0} damage, {1:0} m)", AdjHornDamage(lvl), HornRadius()) },
            };

            // Guardian single-school roster.
            GuardShieldBash = new SpellDef { Name = "Shield Bash", UnlockLevel = 1, Cooldown = 6f, StaminaCost = 15f,
                IconItem = "ShieldBanded", CastAction = CastShieldBash,
                Describe = lvl => Loc.F("spell.shield_bash.desc", "Slam your shield forward ({0} damage) and force the foes you hit to face YOU", AdjBashDamage(lvl)) };
            // Level-1 Skull Crusher runs CastShieldBash and prints AdjBashDamage(lvl), the same
            // cast and damage helper as Shield Bash, with its own name, icon and text.
            VanSkullCrusher = new SpellDef { Name = "Skull Crusher", UnlockLevel = 1, Cooldown = 6f, StaminaCost = 15f,
                IconItem = "MaceBronze", CastAction = CastShieldBash,
                Describe = lvl => Loc.F("spell.skull_crusher.desc", "A merciless shield slam ({0} damage, huge knockback)", AdjBashDamage(lvl)) };
            // Blessing of Light fills four slots: HolyRadius(), BlessLightAttack(),
            // BlessLightArmor() and HolyBuffDuration(). It appends ", mending the wounded" when LP
            // has either tmp_capstone or pal_notable, so either talent alone is enough.
            PalBlessingBase = new SpellDef { Name = "Blessing of Light", UnlockLevel = 1, Cooldown = 30f, StaminaCost = 25f,
                IconItem = "TrophyValkyrie", CastAction = CastBlessingOfLight,
                Describe = lvl => Loc.F("spell.blessing_of_light.desc", "Bless allies within {0:0} m: +{1}% attack and +{2} armor for {3:0} s", HolyRadius(), BlessLightAttack(), BlessLightArmor(), HolyBuffDuration()) + (TalentSystem.Has(LP, "tmp_capstone") || TalentSystem.Has(LP, "pal_notable") ? ", mending the wounded" : "") };
            // GuardianBulwarkBaseOnly holds Shield Bash alone, the opener of WardenGuard and
            // Sentinel.
            GuardianBulwarkBaseOnly = new[] { GuardShieldBash };
            // GuardianVanguardBaseOnly holds the level-1 Skull Crusher alone, the opener of
            // Crusher and Warbringer.
            GuardianVanguardBaseOnly = new[] { VanSkullCrusher };
            // GuardianPaladinBaseOnly holds Blessing of Light alone, the opener of Templar and
            // Lightbringer.
            GuardianPaladinBaseOnly = new[] { PalBlessingBase };

            // Templar's Lay on Hands, Divine Shield and Beacon of Light print HolyRadius(), the
            // same reach as Blessing of Light. Consecration prints HolyGroundRadius() and
            // HolyGroundDuration() and shows a heal from AdjConsecrationHeal(lvl). Lightbringer's
            // Consecration runs the same CastConsecration but shows damage from
            // AdjConsecrationDamage(lvl).
            TemplarSpells = new[]
            {
                PalBlessingBase,
                new SpellDef { Name = "Consecration", UnlockLevel = 10, Cooldown = 20f, StaminaCost = 40f, IconItem = "Honey", CastTime = 1f,
                    CastAction = CastConsecration, Describe = lvl => Loc.F("spell.consecration.desc", "Hallow the ground ({0:0} m, {1:0} s): allies inside recover {2} HP/s", HolyGroundRadius(), HolyGroundDuration(), AdjConsecrationHeal(lvl)) },
                new SpellDef { Name = "Lay on Hands", UnlockLevel = 20, Cooldown = 20f, StaminaCost = 40f, IconItem = "MeadHealthMedium",
                    CastAction = CastLayOnHands, Describe = lvl => Loc.F("spell.lay_on_hands.desc", "A surge of light: you and allies within {0:0} m recover {1} HP", HolyRadius(), AdjLayOnHandsHeal(lvl)) },
                new SpellDef { Name = "Divine Shield", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 35f, IconItem = "ShieldSilver",
                    CastAction = CastDivineShield, Describe = lvl => Loc.F("spell.divine_shield.desc", "A radiant ward covers allies within {0:0} m: +{1} armor for {2:0} s", HolyRadius(), DivineShieldArmor(), DivineShieldDuration()) },
                new SpellDef { Name = "Beacon of Light", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 70f, IconItem = "TrophyValkyrie", CastTime = 1f,
                    CastAction = CastBeaconOfLight, Describe = lvl => Loc.F("spell.beacon_of_light.desc", "A beacon blazes ({0:0} m): {1} HP now and fast regeneration for {2:0} s", HolyRadius(), AdjBeaconHeal(lvl), BeaconDuration()) },
            };
            // Smite appends a piercing clause only with lbr_notable. Wrath of Light appends a
            // heal-per-foe clause only with lbr_wrathheal. Holy Nova and Wrath of Light print
            // their own radius helpers, HolyNovaRadius() and WrathRadius(), not HolyRadius().
            LightbringerSpells = new[]
            {
                PalBlessingBase,
                new SpellDef { Name = "Smite", UnlockLevel = 10, Cooldown = 5f, StaminaCost = 20f, IconItem = "StaffLightning",
                    CastAction = CastSmite, Describe = lvl => Loc.F("spell.smite.desc", "Call down holy light ({0} spirit)", AdjSmiteDamage(lvl)) + (TalentSystem.Has(LP, "lbr_notable") ? ", piercing through foes" : "") },
                new SpellDef { Name = "Holy Nova", UnlockLevel = 20, Cooldown = 12f, StaminaCost = 35f, IconItem = "TrophyValkyrie",
                    CastAction = CastHolyNova, Describe = lvl => Loc.F("spell.holy_nova.desc", "A burst of light around you ({0} spirit, {1:0} m)", AdjHolyNovaDamage(lvl), HolyNovaRadius()) },
                new SpellDef { Name = "Consecration", UnlockLevel = 35, Cooldown = 20f, StaminaCost = 40f, IconItem = "StaffLightning", CastTime = 1f,
                    CastAction = CastConsecration, Describe = lvl => Loc.F("spell.consecration.desc", "Searing hallowed ground ({0:0} m, {1:0} s): enemies inside take {2} spirit/s", HolyGroundRadius(), HolyGroundDuration(), AdjConsecrationDamage(lvl)) },
                new SpellDef { Name = "Wrath of Light", UnlockLevel = 45, Cooldown = 60f, StaminaCost = 80f, IconItem = "TrophyDragonQueen", CastTime = 1.5f,
                    CastAction = CastWrathOfLight, Describe = lvl => Loc.F("spell.wrath_of_light.desc", "The heavens answer ({0} spirit, {1:0} m)", AdjWrathDamage(lvl), WrathRadius()) + (TalentSystem.Has(LP, "lbr_wrathheal") ? " and heals you per foe struck" : "") },
            };
            // WardenGuard's Challenge prints ChallengeRadius() but has the 8 s armor duration as
            // literal text. Shield Wall prints ShieldWallRadius() and ShieldWallDuration().
            // Gjallarhorn's damage and HornRadius() are the same helpers that Horn of War shows in
            // the Vanguard side.
            WardenGuardSpells = new[]
            {
                GuardShieldBash,
                new SpellDef { Name = "Challenge", UnlockLevel = 10, Cooldown = 14f, StaminaCost = 20f, IconItem = "ShieldWood",
                    CastAction = CastChallenge, Describe = lvl => Loc.F("spell.challenge.desc", "Every enemy within {0:0} m turns on you; your defiance grants bonus armor for 8 s", ChallengeRadius()) },
                new SpellDef { Name = "Shield Wall", UnlockLevel = 20, Cooldown = 60f, StaminaCost = 40f, IconItem = "ShieldIronTower",
                    CastAction = CastShieldWall, Describe = lvl => Loc.F("spell.shield_wall.desc", "Skjaldborg! A golden dome ({0:0} m, {1:0} s): armors allies inside, shatters projectiles, repels enemies", ShieldWallRadius(), ShieldWallDuration()) },
                new SpellDef { Name = "Living Fortress", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 35f, IconItem = "ShieldSerpentscale",
                    CastAction = CastLivingFortress, Describe = lvl => Loc.F("spell.living_fortress.desc", "Immense armor for {0:0} s while your presence keeps taunting nearby enemies", FortressDuration()) },
                new SpellDef { Name = "Gjallarhorn", UnlockLevel = 45, Cooldown = 75f, StaminaCost = 80f, IconItem = "TankardOdin",
                    CastAction = CastGjallarhorn, Describe = lvl => Loc.F("spell.gjallarhorn.desc", "Sound Heimdall's horn: {0} damage and a mighty blast ({1:0} m), while allies gain your rampart", AdjHornDamage(lvl), HornRadius()) },
            };
            // Sentinel takes Iron Bulwark at level 10. Thornplate prints ThornplateDuration() and
            // ThornplateReflect(lvl), a level-based figure that is not one of the Adj helpers.
            // Challenge and Gjallarhorn share their texts with WardenGuard.
            SentinelSpells = new[]
            {
                GuardShieldBash,
                new SpellDef { Name = "Iron Bulwark", UnlockLevel = 10, Cooldown = 45f, StaminaCost = 30f, IconItem = "ArmorPaddedCuirass",
                    CastAction = CastIronBulwark, Describe = lvl => Loc.F("spell.iron_bulwark.desc", "Become an unmovable wall for {0:0} s", BulwarkDuration()) },
                new SpellDef { Name = "Challenge", UnlockLevel = 20, Cooldown = 14f, StaminaCost = 20f, IconItem = "ShieldWood",
                    CastAction = CastChallenge, Describe = lvl => Loc.F("spell.challenge.desc", "Every enemy within {0:0} m turns on you; your defiance grants bonus armor for 8 s", ChallengeRadius()) },
                new SpellDef { Name = "Thornplate", UnlockLevel = 35, Cooldown = 45f, StaminaCost = 30f, IconItem = "ShieldSerpentscale",
                    CastAction = CastThornplate, Describe = lvl => Loc.F("spell.thornplate.desc", "Spiked bulwark for {0:0} s: attackers take {1} damage back", ThornplateDuration(), ThornplateReflect(lvl)) },
                new SpellDef { Name = "Gjallarhorn", UnlockLevel = 45, Cooldown = 75f, StaminaCost = 80f, IconItem = "TankardOdin",
                    CastAction = CastGjallarhorn, Describe = lvl => Loc.F("spell.gjallarhorn.desc", "Sound Heimdall's horn: {0} damage and a mighty blast ({1:0} m), while allies gain your rampart", AdjHornDamage(lvl), HornRadius()) },
            };
            // Crusher's Shield Storm text has "2 s" and "4 m" as literal figures with only the
            // per-hit damage from AdjStormTickDamage(lvl). Earthbreaker prints
            // EarthbreakerRadius() and has a CastTime of 1. Ground Slam here omits the taunt
            // clause that GuardianSpells' text carries.
            CrusherSpells = new[]
            {
                VanSkullCrusher,
                new SpellDef { Name = "Ground Slam", UnlockLevel = 10, Cooldown = 18f, StaminaCost = 35f, IconItem = "SledgeIron",
                    CastAction = CastGroundSlam, Describe = lvl => Loc.F("spell.ground_slam.desc", "Shake the earth ({0} damage, {1:0} m)", AdjStompDamage(lvl), StompRadius()) },
                new SpellDef { Name = "Assault Leap", UnlockLevel = 20, Cooldown = 12f, StaminaCost = 25f, IconItem = "ShieldBronzeBuckler",
                    CastAction = CastGuardianLeap, Describe = lvl => Loc.F("spell.assault_leap.desc", "Leap into the fray ({0} damage on landing)", AdjLeapDamage(lvl)) },
                new SpellDef { Name = "Shield Storm", UnlockLevel = 35, Cooldown = 20f, StaminaCost = 40f, IconItem = "ShieldIronSquare",
                    CastAction = CastShieldStorm, Describe = lvl => Loc.F("spell.shield_storm.desc", "Spin with your shield out for 2 s ({0} damage per hit, 4 m)", AdjStormTickDamage(lvl)) },
                new SpellDef { Name = "Earthbreaker", UnlockLevel = 45, Cooldown = 45f, StaminaCost = 60f, IconItem = "SledgeDemolisher", CastTime = 1f,
                    CastAction = CastEarthbreaker, Describe = lvl => Loc.F("spell.earthbreaker.desc", "Shatter the ground ({0} damage, {1:0} m) with a devastating quake", AdjEarthbreakerDamage(lvl), EarthbreakerRadius()) },
            };
            // Warbringer's Battle Frenzy still runs CastLivingFortress but prints FrenzyAttack()
            // under its own battle_frenzy key. Shattering Shout prints ShoutRadius(), where
            // VanguardSpells writes "6 m" literally.
            WarbringerSpells = new[]
            {
                VanSkullCrusher,
                new SpellDef { Name = "Assault Leap", UnlockLevel = 10, Cooldown = 12f, StaminaCost = 25f, IconItem = "ShieldBronzeBuckler",
                    CastAction = CastGuardianLeap, Describe = lvl => Loc.F("spell.assault_leap.desc", "Leap into the fray ({0} damage on landing)", AdjLeapDamage(lvl)) },
                new SpellDef { Name = "Battle Frenzy", UnlockLevel = 20, Cooldown = 45f, StaminaCost = 35f, IconItem = "TrophyFenring",
                    CastAction = CastLivingFortress, Describe = lvl => Loc.F("spell.battle_frenzy.desc", "Immense armor and battle frenzy (+{0}% attack) for {1:0} s", FrenzyAttack(), FortressDuration()) },
                new SpellDef { Name = "Shattering Shout", UnlockLevel = 35, Cooldown = 8f, StaminaCost = 20f, IconItem = "Club",
                    CastAction = CastShatteringShout, Describe = lvl => Loc.F("spell.shattering_shout.desc", "A shout that shatters bone ({0} damage in a {1:0} m wave of force)", AdjShoutDamage(lvl), ShoutRadius()) },
                new SpellDef { Name = "Horn of War", UnlockLevel = 45, Cooldown = 75f, StaminaCost = 80f, IconItem = "TankardOdin",
                    CastAction = CastGjallarhorn, Describe = lvl => Loc.F("spell.horn_of_war.desc", "A devastating war blast ({0} damage, {1:0} m)", AdjHornDamage(lvl), HornRadius()) },
            };
            // ThornweaverSpells is an eight-slot Druid variant at levels 10 through 80. Thorn Sap
            // runs CastRegrowth and shows AdjRegrowthHeal(lvl) beside AdjThornSapDamage(lvl), with
            // its "5 m" reach as literal text. Poison Bloom runs CastHealingBloom and prints
            // AdjBloomPoison(lvl) per second. Nature's Fury writes "+15%" literally where Skald
            // calls NatureFuryAttack(). Forest Blessing uses the same 25-or-15 dru_inspiring
            // choice as DruidSpells.
            ThornweaverSpells = new[]
            {
                new SpellDef { Name = "Thorn Burst", UnlockLevel = 10, Cooldown = 6f, StaminaCost = 15f,
                    IconItem = "Thistle", CastAction = CastThornBurst,
                    Describe = lvl => Loc.F("spell.thorn_burst.desc", "A burst of thorns erupts in front of you ({0} pierce damage)", AdjThornDamage(lvl)) },
                new SpellDef { Name = "Thorn Sap", UnlockLevel = 20, Cooldown = 12f, StaminaCost = 25f,
                    IconItem = "Dandelion", CastAction = CastRegrowth,
                    Describe = lvl => Loc.F("spell.thorn_sap.desc", "Life flows from the thorns: allies recover {0} HP while enemies within 5 m are lashed ({1} pierce)", AdjRegrowthHeal(lvl), AdjThornSapDamage(lvl)) },
                new SpellDef { Name = "Forest Blessing", UnlockLevel = 30, Cooldown = 25f, StaminaCost = 25f,
                    IconItem = "AncientSeed", CastAction = CastForestBlessing,
                    Describe = lvl => Loc.F("spell.forest_blessing.desc", "The wild empowers allies within {0:0} m: +{1}% attack and swift stamina for {2:0} s", BlessingRadius(), TalentSystem.Has(LP, "dru_inspiring") ? 25 : 15, ForestBlessingDuration()) },
                new SpellDef { Name = "Poison Bloom", UnlockLevel = 40, Cooldown = 30f, StaminaCost = 40f,
                    IconItem = "Ooze", CastTime = 1.5f, CastAction = CastHealingBloom,
                    Describe = lvl => Loc.F("spell.poison_bloom.desc", "A venomous circle blooms ({0:0} m, {1:0} s): enemies inside are poisoned for {2} per second", BloomRadius(), BloomDuration(), AdjBloomPoison(lvl)) },
                new SpellDef { Name = "Wind's Grace", UnlockLevel = 50, Cooldown = 30f, StaminaCost = 30f,
                    IconItem = "Feathers", CastAction = CastWindsGrace,
                    Describe = lvl => Loc.F("spell.wind_s_grace.desc", "The wind carries allies within {0:0} m: far lighter running for {1:0} s", BlessingRadius(), WindsGraceDuration()) },
                new SpellDef { Name = "Grasping Roots", UnlockLevel = 60, Cooldown = 15f, StaminaCost = 35f,
                    IconItem = "Root", CastAction = CastGraspingRoots,
                    Describe = lvl => Loc.F("spell.grasping_roots.desc", "Roots erupt from the earth ({0} pierce + poison damage, {1:0} m) and hurl enemies away", AdjRootsDamage(lvl), RootsRadius()) },
                new SpellDef { Name = "Nature's Fury", UnlockLevel = 70, Cooldown = 30f, StaminaCost = 50f,
                    IconItem = "TrophyAbomination", CastAction = CastForestEmbrace,
                    Describe = lvl => Loc.F("spell.nature_s_fury.desc", "Allies within {0:0} m deal +15% pierce and poison damage for {1:0} s", NatureFuryRadius(), NatureFuryDuration()) },
                new SpellDef { Name = "Wrath of Yggdrasil", UnlockLevel = 80, Cooldown = 75f, StaminaCost = 80f,
                    IconItem = "YggdrasilWood", CastTime = 2.5f, CastAction = CastWrathOfYggdrasil,
                    Describe = lvl => Loc.F("spell.wrath_of_yggdrasil.desc", "The World Tree strikes: enemies take {0} pierce + poison damage from the erupting roots, allies recover {1} HP", AdjYggdrasilDamage(lvl), AdjYggdrasilHeal(lvl)) },
            };

            // Ember minions — warbands of fire imps / magma elementals.
            FireMinions = new List<Character>();
            // The minion lists are created here, so they are non-null and empty once any static
            // member of Abilities is first used. Code that adds to them or reads them always
            // starts from an empty list, not from null.
            MagmaMinions = new List<Character>();
            // FireArmy is a separate empty list from FireMinions and MagmaMinions, so entries
            // tracked here are counted apart from the other two.
            FireArmy = new List<Character>();
            // MagmaPrefabNames lists three prefab names, the last being FireImpPrefab, whose value
            // is read at the moment this array is built.
            MagmaPrefabNames = new[] { "BlobLava", "Charred_Melee", FireImpPrefab };
            // SpiritMinions starts empty like the other minion lists.
            SpiritMinions = new List<Character>();
            // Shared minions (Necromancer).
            Minions = new List<Character>();
            // Minions and ArmyMinions are kept as two lists, both empty at this point.
            ArmyMinions = new List<Character>();

            // BuildAscendantPaths runs after the Mage through Thornweaver rosters, the BaseOnly
            // arrays and the minion lists are assigned. It runs before the Ranger fields below,
            // which still hold their default values at this moment.
            AscendantPaths = BuildAscendantPaths();
            // ExpandedRosterCache starts as an empty dictionary from string keys to SpellDef
            // arrays, so every key is absent until something stores a roster under it.
            ExpandedRosterCache = new Dictionary<string, SpellDef[]>();
            // AscensionUltimates starts empty, keyed by PlayerClass, with one SpellDef per key at
            // most since a dictionary key holds a single value.
            AscensionUltimates = new Dictionary<PlayerClass, SpellDef>();

            // ---- Ranger path (one chord per core weapon school) ----
            RangerMarkedShot = RangerSpell("Marked Shot", 1, 8f, 12f, "ArrowBronze", 0f,
                lvl => Loc.F("spell.marked_shot.desc", "A precise shot ({0} pierce)", RangerDamage(13, lvl)), CastMarkedShot);
            // Ranger entries are built through RangerSpell from positional arguments: name, unlock
            // level, two numbers, an icon item name, a further number, a Describe lambda and a
            // cast method. Every damage figure is RangerDamage(base, lvl) with a per-spell base:
            // 11 for Evasive Shot against 13 for Marked Shot, so at any one level Evasive Shot
            // reports the smaller figure if RangerDamage grows with its base.
            RangerEvasiveShot = RangerSpell("Evasive Shot", 1, 8f, 14f, "BowFineWood", 0f,
                lvl => Loc.F("spell.evasive_shot.desc", "Loose an arrow ({0} pierce) and leap away", RangerDamage(11, lvl)), CastEvasiveShot);
            // Snare Trap's "arms after 1 s" is literal text. Only its damage, RangerDamage(10,
            // lvl), depends on the level.
            RangerSnareTrap = RangerSpell("Snare Trap", 1, 14f, 15f, "BronzeNails", 0f,
                lvl => Loc.F("spell.snare_trap.desc", "Set a hidden snare ({0} pierce, arms after 1 s)", RangerDamage(10, lvl)), CastSnareTrap);
            // RangerMarksmanshipBaseOnly holds Marked Shot alone, the opener of Deadeye and
            // Arbalist.
            RangerMarksmanshipBaseOnly = new[] { RangerMarkedShot };
            // RangerSkirmishingBaseOnly holds Evasive Shot alone, the opener of Pathfinder and
            // Volley Master.
            RangerSkirmishingBaseOnly = new[] { RangerEvasiveShot };
            // RangerWildernessBaseOnly holds Snare Trap alone, the opener of Trapper and Falconer.
            RangerWildernessBaseOnly = new[] { RangerSnareTrap };

            // Ranger path rosters unlock at 1, 10, 20, 40 and 60, unlike the 35/45 steps of the
            // other five-spell paths. Deadeye's damage bases climb 13, 25, 30, 45 and 72, each
            // passed to RangerDamage with the same lvl. One Shot carries 1.8 as its sixth
            // argument, the largest in this roster.
            DeadeyeSpells = new[]
            {
                RangerMarkedShot,
                RangerSpell("Aimed Shot", 10, 13f, 20f, "BowHuntsman", 1f,
                    lvl => Loc.F("spell.aimed_shot.desc", "A carefully aimed arrow ({0} pierce)", RangerDamage(25, lvl)), CastAimedShot),
                RangerSpell("Hunter's Mark", 20, 22f, 24f, "TrophySerpent", 0f,
                    lvl => Loc.F("spell.hunter_s_mark.desc", "Mark and strike the nearest prey ({0} pierce)", RangerDamage(30, lvl)), CastHuntersMark),
                RangerSpell("Heartseeker", 40, 30f, 32f, "ArrowSilver", 1.2f,
                    lvl => Loc.F("spell.heartseeker.desc", "A lethal shot that punishes wounded prey ({0} pierce)", RangerDamage(45, lvl)), CastHeartseeker),
                RangerSpell("One Shot", 60, 55f, 48f, "BowSpineSnap", 1.8f,
                    lvl => Loc.F("spell.one_shot.desc", "The hunt ends in one impossible arrow ({0} pierce)", RangerDamage(72, lvl)), CastOneShot)
            };
            // Arbalist's Pavise uses Loc.T with "12 s" written into the text, so none of its
            // figures comes from a helper. Ballista Salvo says "seven" bolts literally and prints
            // only the per-bolt RangerDamage(22, lvl).
            ArbalistSpells = new[]
            {
                RangerMarkedShot,
                RangerSpell("Armor Breaker", 10, 14f, 22f, "CrossbowArbalest", 0.8f,
                    lvl => Loc.F("spell.armor_breaker.desc", "A crushing bolt ({0} pierce, heavy knockback)", RangerDamage(28, lvl)), CastArmorBreaker),
                RangerSpell("Pavise", 20, 28f, 25f, "ShieldIronTower", 0f,
                    lvl => Loc.T("spell.pavise.desc", "Brace behind a field shield: greatly increased armor for 12 s"), CastPavise),
                RangerSpell("Siege Bolt", 40, 34f, 36f, "BoltCarapace", 1.3f,
                    lvl => Loc.F("spell.siege_bolt.desc", "A siege projectile detonates through a line ({0} pierce)", RangerDamage(48, lvl)), CastSiegeBolt),
                RangerSpell("Ballista Salvo", 60, 58f, 50f, "CrossbowRipper", 1.5f,
                    lvl => Loc.F("spell.ballista_salvo.desc", "Fire seven heavy bolts in a disciplined salvo ({0} each)", RangerDamage(22, lvl)), CastBallistaSalvo)
            };
            // Pathfinder's Quickstep and Windrunner use Loc.T, so their texts are fixed and
            // Windrunner's "12 s" does not follow any helper. Rapid Fire's "five" and Ghost
            // Trail's "seven" arrow counts are literal, and only their per-arrow damages are
            // computed.
            PathfinderSpells = new[]
            {
                RangerEvasiveShot,
                RangerSpell("Quickstep", 10, 10f, 16f, "Feathers", 0f,
                    lvl => Loc.T("spell.quickstep.desc", "Surge forward along a safe path"), CastQuickstep),
                RangerSpell("Rapid Fire", 20, 22f, 26f, "BowFineWood", 0f,
                    lvl => Loc.F("spell.rapid_fire.desc", "Loose five arrows while moving ({0} each)", RangerDamage(13, lvl)), CastRapidFire),
                RangerSpell("Windrunner", 40, 35f, 30f, "MeadStaminaMedium", 0f,
                    lvl => Loc.T("spell.windrunner.desc", "Move almost without stamina cost and recover breath for 12 s"), CastWindrunner),
                RangerSpell("Ghost Trail", 60, 52f, 44f, "TrophyHare", 0f,
                    lvl => Loc.F("spell.ghost_trail.desc", "Become a streak of wind and fire seven arrows ({0} each)", RangerDamage(18, lvl)), CastGhostTrail)
            };
            // Volley Master's counts are all literal text: five arrows for Split Shot, twelve for
            // Arrow Rain, three waves for Suppressing Volley and twenty-four for Skyfall Barrage.
            // Each prints one per-arrow or per-wave figure from RangerDamage with bases 10, 12, 18
            // and 19.
            VolleyMasterSpells = new[]
            {
                RangerEvasiveShot,
                RangerSpell("Split Shot", 10, 12f, 20f, "ArrowBronze", 0f,
                    lvl => Loc.F("spell.split_shot.desc", "Loose five arrows in a wide fan ({0} each)", RangerDamage(10, lvl)), CastSplitShot),
                RangerSpell("Arrow Rain", 20, 25f, 28f, "BowDraugrFang", 0f,
                    lvl => Loc.F("spell.arrow_rain.desc", "Twelve arrows rain over the target ground ({0} each)", RangerDamage(12, lvl)), CastArrowRain),
                RangerSpell("Suppressing Volley", 40, 36f, 38f, "ArrowCarapace", 0f,
                    lvl => Loc.F("spell.suppressing_volley.desc", "Three ordered waves pin down a wide area ({0} per wave)", RangerDamage(18, lvl)), CastSuppressingVolley),
                RangerSpell("Skyfall Barrage", 60, 60f, 52f, "TrophyGjall", 1.2f,
                    lvl => Loc.F("spell.skyfall_barrage.desc", "Twenty-four arrows darken the sky ({0} each)", RangerDamage(19, lvl)), CastSkyfallBarrage)
            };
            // Trapper's Caltrops says three pulses and Grand Hunt five linked traps, both as
            // literal text. Explosive Trap and Venom Mine name two damage kinds but print a single
            // RangerDamage figure (bases 30 and 38).
            TrapperSpells = new[]
            {
                RangerSnareTrap,
                RangerSpell("Caltrops", 10, 18f, 20f, "BronzeNails", 0f,
                    lvl => Loc.F("spell.caltrops.desc", "Scatter caltrops that strike in three pulses ({0} pierce)", RangerDamage(9, lvl)), CastCaltrops),
                RangerSpell("Explosive Trap", 20, 25f, 28f, "BombOoze", 0f,
                    lvl => Loc.F("spell.explosive_trap.desc", "Set an explosive ambush ({0} fire and blunt)", RangerDamage(30, lvl)), CastExplosiveTrap),
                RangerSpell("Venom Mine", 40, 34f, 36f, "Guck", 0f,
                    lvl => Loc.F("spell.venom_mine.desc", "Set a poisonous mine ({0} poison and pierce)", RangerDamage(38, lvl)), CastVenomMine),
                RangerSpell("Grand Hunt", 60, 58f, 50f, "TrophyGoblinShaman", 0f,
                    lvl => Loc.F("spell.grand_hunt.desc", "Seed the hunting ground with five linked traps ({0} each)", RangerDamage(26, lvl)), CastGrandHunt)
            };
            // Falconer's Scout's Mark says "three coordinated strikes" literally at
            // RangerDamage(14, lvl) each. Wingstorm prints a per-wave figure. Apex Companion uses
            // Loc.T with "35 s" written in, so its duration text stays fixed whatever the level.
            FalconerSpells = new[]
            {
                RangerSnareTrap,
                RangerSpell("Falcon Strike", 10, 13f, 18f, "Feathers", 0f,
                    lvl => Loc.F("spell.falcon_strike.desc", "Your raptor dives onto the chosen prey ({0} pierce)", RangerDamage(22, lvl)), CastFalconStrike),
                RangerSpell("Scout's Mark", 20, 24f, 26f, "TrophyHatchling", 0f,
                    lvl => Loc.F("spell.scout_s_mark.desc", "The raptor marks a target for three coordinated strikes ({0} each)", RangerDamage(14, lvl)), CastScoutsMark),
                RangerSpell("Wingstorm", 40, 36f, 38f, "TrophyDeathsquito", 0f,
                    lvl => Loc.F("spell.wingstorm.desc", "A spiral of feathers tears nearby enemies ({0} per wave)", RangerDamage(20, lvl)), CastWingstorm),
                RangerSpell("Apex Companion", 60, 65f, 50f, "TrophySeeker", 1f,
                    lvl => Loc.T("spell.apex_companion.desc", "Call a temporary great raptor to hunt beside you for 35 s"), CastApexCompanion)
            };
        }
    }
}
