/*
 * Keeps each player's talent picks as a comma-separated list of per-tier indices in
 * Player.m_customData and turns those picks into gameplay numbers. GetTree chooses the table an
 * index resolves against: the base tree, or the shared tier 1 plus AltTiers for the Alternative
 * spec. Has, Rank and Mult answer per-talent queries, and switch to TreeV2 ranks for classes that
 * TreeV2.IsV2 reports. DamageMult, HealMult, CooldownMultiplier, StaminaCostMultiplier and
 * FlatCooldownReduction combine those answers by hard-coded talent ids, plus synergies that turn
 * on at three pool talents. Lookups outside TreeV2 re-parse the stored string on every call; only
 * merged alternative trees are cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Talent trees: 8 tiers per class, each tier is a forced choice of one of
    /// 3 talents. Levels 10..80 unlock tiers 1..8; unchosen tiers hold the
    /// unused points. Choices live in player custom data
    /// ("cdv_talents" = 8 comma-separated values, -1 = not chosen),
    /// synced to peers via Player.m_customData.
    /// Effects are applied by looking the choices up where they are relevant.
    /// </summary>
    public static class TalentSystem
    {
        /// <summary>
        /// Custom-data key holding the tier picks. GetChoices reads it, and SetChoice and
        /// ResetForkedTiers write it. It lives in Player.m_customData, so any code reading that
        /// dictionary sees the same string. Changing the key orphans every pick already stored
        /// under the old one.
        /// </summary>
        private const string KeyTalents = "cdv_talents";

        /// <summary>
        /// Tier count shared by the tree tables, the choice array length and the level-unlock
        /// clamp. Every class array in Trees must hold this many tiers, and every AltTiers array
        /// must hold Tiers - 1. GetTree and Has index them up to Tiers - 1 without checking their
        /// lengths.
        /// </summary>
        public const int Tiers = 8;
        /// <summary>
        /// Respec price used only when the plugin's TalentResetCost config entry is null; see
        /// RespecCostCoins.
        /// </summary>
        public const int DefaultRespecCostCoins = 100;

        /// <summary>
        /// Base trees per class, indexed tree[tier][choice]. Each tier holds three talents, so a
        /// stored choice of 0, 1 or 2 (the range SetChoice accepts) names one TalentDef. A class
        /// missing here makes GetTree return null and Has return false for it. The ids are the keys
        /// looked up everywhere else in this class, so renaming one here without renaming it in
        /// DamageMult, FlatCooldownReduction or a synergy pool turns its effect off without any
        /// error.
        /// </summary>
        public static readonly Dictionary<PlayerClass, TalentDef[][]> Trees =
            new Dictionary<PlayerClass, TalentDef[][]>
        {
            {
                PlayerClass.Mage, new[]
                {
                    new[] { // Tier 1
                        new TalentDef("mage_pyro", "Pyromancer", "+15% fire damage"),
                        new TalentDef("mage_cryo", "Cryomancer", "+15% frost damage"),
                        new TalentDef("mage_fulm", "Fulminator", "+15% lightning damage")
                    },
                    new[] { // Tier 2
                        new TalentDef("mage_swift", "Swift Mind", "-10% ability cooldowns"),
                        new TalentDef("mage_efficient", "Efficient Casting", "-20% ability stamina cost"),
                        new TalentDef("mage_manawell", "Mana Well", "+20% eitr regeneration")
                    },
                    new[] { // Tier 3
                        new TalentDef("mage_splitter", "Splitter", "Ice Shards fires 2 extra shards"),
                        new TalentDef("mage_widenova", "Wider Nova", "+25% area for Frost Nova and storm bolts"),
                        new TalentDef("mage_velocity", "Velocity", "+30% projectile speed")
                    },
                    new[] { // Tier 4
                        new TalentDef("mage_stormlance", "Stormlance", "Lightning Bolt deals +30% damage"),
                        new TalentDef("mage_battlemage", "Battle Mage", "+15 armor"),
                        new TalentDef("mage_glass", "Glass Cannon", "+15% spell damage, +20% stamina cost")
                    },
                    new[] { // Tier 5
                        new TalentDef("mage_inferno", "Inferno", "Ring of Fire hurls 16 fireballs"),
                        new TalentDef("mage_blazing", "Blazing Ring", "Ring of Fire deals +25% damage"),
                        new TalentDef("mage_permafrost", "Permafrost", "Frost Nova radius +3 m")
                    },
                    new[] { // Tier 6
                        new TalentDef("mage_enduring", "Enduring Runes", "Rune Shield lasts +50% longer"),
                        new TalentDef("mage_secondwind", "Second Wind", "Casting Rune Shield heals you"),
                        new TalentDef("mage_runicward", "Runic Ward", "Rune Shield dome +3 m radius")
                    },
                    new[] { // Tier 7
                        new TalentDef("mage_tempest", "Tempest", "Lightning Storm strikes 4 extra bolts"),
                        new TalentDef("mage_chrono", "Chronomancer", "-20% all ability cooldowns"),
                        new TalentDef("mage_godspark", "Godspark", "-30% all ability stamina costs")
                    },
                    new[] { // Tier 8
                        new TalentDef("mage_meteormastery", "Meteor Mastery", "Wrath of the Gods +3 meteors"),
                        new TalentDef("mage_cataclysm", "Cataclysm", "Meteors deal +25% damage"),
                        new TalentDef("mage_archmage", "Archmage", "+10% all spell damage")
                    }
                }
            },
            {
                PlayerClass.Berserker, new[]
                {
                    new[] { // Tier 1
                        new TalentDef("bers_brute", "Brute", "+15% blunt damage"),
                        new TalentDef("bers_slasher", "Slasher", "+15% slash damage"),
                        new TalentDef("bers_impaler", "Impaler", "+15% pierce damage")
                    },
                    new[] { // Tier 2
                        new TalentDef("bers_marathon", "Marathon", "-20% run stamina drain"),
                        new TalentDef("bers_irongrip", "Iron Grip", "-20% attack stamina cost"),
                        new TalentDef("bers_packmule", "Pack Mule", "+30 carry weight")
                    },
                    new[] { // Tier 3
                        new TalentDef("bers_longcharge", "Long Charge", "Charge travels 50% farther"),
                        new TalentDef("bers_heavyimpact", "Heavy Impact", "Charge deals +50% damage"),
                        new TalentDef("bers_warmup", "Warm-up", "War Cry cooldown -4 s")
                    },
                    new[] { // Tier 4
                        new TalentDef("bers_tremor", "Tremor", "Seismic Blow radius +3 m"),
                        new TalentDef("bers_stonefist", "Stonefist", "Seismic Blow deals +30% damage"),
                        new TalentDef("bers_bulwark", "Bulwark", "+15 armor"),
                    },
                    new[] { // Tier 5
                        new TalentDef("bers_lastingfury", "Lasting Fury", "Berserker Fury lasts 25 s"),
                        new TalentDef("bers_raging", "Raging Blows", "Fury grants +45% damage instead of +30%"),
                        new TalentDef("bers_trance", "Battle Trance", "Fury also grants +20% stamina regen")
                    },
                    new[] { // Tier 6
                        new TalentDef("bers_juggernaut", "Juggernaut", "Iron Skin is 50% stronger"),
                        new TalentDef("bers_extended", "Extended Plating", "Iron Skin lasts 30 s"),
                        new TalentDef("bers_ironwill", "Iron Will", "Casting Iron Skin heals you"),
                    },
                    new[] { // Tier 7
                        new TalentDef("bers_cyclone", "Cyclone", "Whirlwind lasts +2 s"),
                        new TalentDef("bers_razor", "Razor Edge", "Whirlwind deals +30% damage"),
                        new TalentDef("bers_widearc", "Wide Arc", "Whirlwind radius 5.5 m")
                    },
                    new[] { // Tier 8
                        new TalentDef("bers_titan", "Titan", "Titanic Slam radius +4 m"),
                        new TalentDef("bers_earthbreaker", "Earthbreaker", "Titanic Slam deals +40% damage"),
                        new TalentDef("bers_warlord", "Warlord", "+10% all melee damage")
                    }
                }
            },
            {
                PlayerClass.Necromancer, new[]
                {
                    new[] { // Tier 1
                        new TalentDef("necro_venom", "Venom", "+15% poison damage"),
                        new TalentDef("necro_spirit", "Spiritcaller", "+15% spirit damage"),
                        new TalentDef("necro_darkharvest", "Dark Harvest", "Life Drain heals +50% more")
                    },
                    new[] { // Tier 2
                        new TalentDef("necro_bonecollector", "Bone Collector", "+1 max skeleton"),
                        new TalentDef("necro_swiftdeath", "Swift Death", "-10% ability cooldowns"),
                        new TalentDef("necro_gravevigor", "Grave Vigor", "+15% health regeneration")
                    },
                    new[] { // Tier 3
                        new TalentDef("necro_virulence", "Virulence", "Ooze Bomb deals +25% damage"),
                        new TalentDef("necro_graveward", "Grave Ward", "+15 armor"),
                        new TalentDef("necro_defthands", "Deft Hands", "Ooze Bomb cooldown -3 s")
                    },
                    new[] { // Tier 4
                        new TalentDef("necro_miasma", "Miasma", "Toxic Cloud radius +2 m"),
                        new TalentDef("necro_plague", "Plague Bearer", "Toxic Cloud lasts 2 extra waves"),
                        new TalentDef("necro_corrosion", "Corrosion", "Poison waves deal +30% damage")
                    },
                    new[] { // Tier 5
                        new TalentDef("necro_wailing", "Wailing Souls", "Spectral Wave deals +30% damage"),
                        new TalentDef("necro_terror", "Terror", "Spectral Wave knockback doubled"),
                        new TalentDef("necro_soulfeast", "Soul Feast", "Spectral Wave heals you per enemy hit"),
                    },
                    new[] { // Tier 6
                        new TalentDef("necro_ossified", "Ossified", "Bone Armor is 50% stronger"),
                        new TalentDef("necro_boneward", "Bone Ward", "Bone Armor lasts 30 s"),
                        new TalentDef("necro_marrow", "Marrow Might", "Bone Armor also grants +25 carry weight")
                    },
                    new[] { // Tier 7
                        new TalentDef("necro_acidrain", "Acid Rain", "Putrid Rain drops 4 extra bombs"),
                        new TalentDef("necro_doubletoxin", "Double Toxin", "Putrid Rain bombs deal +30% damage"),
                        new TalentDef("necro_wideblight", "Wide Blight", "Putrid Rain covers +3 m")
                    },
                    new[] { // Tier 8
                        new TalentDef("necro_overlord", "Overlord", "+1 max skeleton"),
                        new TalentDef("necro_legion", "Legion", "Army of the Dead raises 6 skeletons"),
                        new TalentDef("necro_lich", "Lich", "+15% poison and spirit damage")
                    }
                }
            },
            {
                PlayerClass.Einherjar, new[]
                {
                    new[] { // Tier 1
                        new TalentDef("einh_storm", "Storm Chosen", "+15% lightning damage"),
                        new TalentDef("einh_soul", "Soul Chosen", "+15% spirit damage"),
                        new TalentDef("einh_godspear", "Godspear", "+15% pierce damage")
                    },
                    new[] { // Tier 2
                        new TalentDef("einh_skybound", "Skybound", "-20% jump stamina cost"),
                        new TalentDef("einh_swiftwings", "Swift Wings", "-10% ability cooldowns"),
                        new TalentDef("einh_vigor", "Valhalla's Vigor", "+15% health regeneration")
                    },
                    new[] { // Tier 3
                        new TalentDef("einh_hymn", "Battle Hymn", "Battle Blessing lasts 20 s"),
                        new TalentDef("einh_heavypoint", "Heavy Point", "Spear of the Gods deals +30% damage"),
                        new TalentDef("einh_ward", "Einherjar Ward", "+15 armor"),
                    },
                    new[] { // Tier 4
                        new TalentDef("einh_farsight", "Far Sight", "Judgement strike radius +2 m"),
                        new TalentDef("einh_crashdive", "Crashing Dive", "Sky Dive deals +40% damage"),
                        new TalentDef("einh_longflight", "Long Flight", "Sky Dive travels 50% farther")
                    },
                    new[] { // Tier 5
                        new TalentDef("einh_stormherald", "Storm Herald", "Judgement calls a second bolt (60% damage)"),
                        new TalentDef("einh_piercingvolley", "Piercing Volley", "Spear Volley deals +30% damage"),
                        new TalentDef("einh_twinspears", "Twin Spears", "Spear Volley throws 2 extra spears")
                    },
                    new[] { // Tier 6
                        new TalentDef("einh_bulwark", "Aegis Bulwark", "Aegis of Valhalla is 50% stronger"),
                        new TalentDef("einh_extaegis", "Enduring Aegis", "Aegis of Valhalla lasts 30 s"),
                        new TalentDef("einh_repel", "Repelling Aegis", "Aegis knockback doubled")
                    },
                    new[] { // Tier 7
                        new TalentDef("einh_twinfallen", "Twin Fallen", "+1 max fallen spirit"),
                        new TalentDef("einh_rally", "Rallying Call", "Call the Fallen also grants Battle Blessing"),
                        new TalentDef("einh_spiritbond", "Spirit Bond", "Call the Fallen heals you")
                    },
                    new[] { // Tier 8
                        new TalentDef("einh_worldbreaker", "Worldbreaker", "Ragnarök deals +40% damage"),
                        new TalentDef("einh_endlessstorm", "Endless Storm", "Ragnarök chains 4 extra bolts"),
                        new TalentDef("einh_ascendant", "Ascendant", "-20% all ability cooldowns")
                    }
                }
            },
            {
                PlayerClass.Guardian, new[]
                {
                    new[] { // Tier 1
                        new TalentDef("gua_brawn", "Brawn", "+15% blunt damage"),
                        new TalentDef("gua_stalwart", "Stalwart", "+15 armor"),
                        new TalentDef("gua_bash", "Bone Breaker", "Shield Bash deals +30% damage"),
                    },
                    new[] { // Tier 2
                        new TalentDef("gua_provoker", "Provoker", "Challenge radius +4 m"),
                        new TalentDef("gua_defiant", "Defiant", "Challenge grants +20 extra armor"),
                        new TalentDef("gua_packbearer", "Pack Bearer", "+30 carry weight")
                    },
                    new[] { // Tier 3
                        new TalentDef("gua_wideskjald", "Wide Skjaldborg", "Shield Wall radius +3 m"),
                        new TalentDef("gua_longskjald", "Enduring Skjaldborg", "Shield Wall lasts +10 s"),
                        new TalentDef("gua_swiftwall", "Quick Formation", "Shield Wall cooldown -15 s"),
                    },
                    new[] { // Tier 4
                        new TalentDef("gua_longleap", "Long Leap", "Guardian's Leap travels 50% farther"),
                        new TalentDef("gua_heavylanding", "Heavy Landing", "Guardian's Leap deals +40% damage"),
                        new TalentDef("gua_rampart", "Lasting Rampart", "Leap shields allies for 20 s"),
                    },
                    new[] { // Tier 5
                        new TalentDef("gua_ironbul", "Unyielding", "Iron Bulwark is 50% stronger"),
                        new TalentDef("gua_extbul", "Tempered Plates", "Iron Bulwark lasts 30 s"),
                        new TalentDef("gua_secondwind", "Second Wind", "Casting Iron Bulwark heals you")
                    },
                    new[] { // Tier 6
                        new TalentDef("gua_tremor", "Tremor", "Ground Slam radius +3 m"),
                        new TalentDef("gua_stonefist", "Stonefist", "Ground Slam deals +30% damage"),
                        new TalentDef("gua_quickstomp", "Quick Stomp", "Ground Slam cooldown -5 s")
                    },
                    new[] { // Tier 7
                        new TalentDef("gua_fortress", "Unbreakable", "Living Fortress is 50% stronger"),
                        new TalentDef("gua_extfort", "Eternal Fortress", "Living Fortress lasts 30 s"),
                        new TalentDef("gua_vigilant", "Vigilant", "+15% health regeneration")
                    },
                    new[] { // Tier 8
                        new TalentDef("gua_hornbreaker", "Hornbreaker", "Gjallarhorn deals +40% damage"),
                        new TalentDef("gua_greathorn", "Great Horn", "Gjallarhorn radius +4 m"),
                        new TalentDef("gua_titan", "Titan of the Hall", "-20% all ability cooldowns")
                    }
                }
            },
            {
                PlayerClass.Druid, new[]
                {
                    new[] { // Tier 1
                        new TalentDef("dru_thorns", "Thorned", "+15% pierce damage"),
                        new TalentDef("dru_mender", "Green Hands", "Regrowth heals +25%"),
                        new TalentDef("dru_breath", "Forest Breath", "-20% ability stamina cost")
                    },
                    new[] { // Tier 2
                       new TalentDef("dru_sharpthorns", "Sharp Thorns", "Thorn Burst deals +30% damage"),
                       new TalentDef("dru_reach", "Deep Roots", "Group blessings reach +4 m"),
                       new TalentDef("dru_swift", "Swift Sap", "-10% ability cooldowns")
                    },
                    new[] { // Tier 3
                       new TalentDef("dru_longblessing", "Old Growth", "Forest Blessing lasts 20 s"),
                       new TalentDef("dru_inspiring", "Wild Heart", "Forest Blessing grants +25% attack instead of +15%"),
                       new TalentDef("dru_vigorous", "Vigorous", "+15% stamina regeneration")
                    },
                    new[] { // Tier 4
                       new TalentDef("dru_bloom", "Lush Bloom", "Healing Bloom heals +50%"),
                       new TalentDef("dru_widebloom", "Wide Meadow", "Healing Bloom radius +2 m"),
                       new TalentDef("dru_longbloom", "Perennial", "Healing Bloom lasts +6 s")
                    },
                    new[] { // Tier 5
                       new TalentDef("dru_longwind", "Enduring Breeze", "Wind's Grace lasts 30 s"),
                       new TalentDef("dru_windrunner", "Windrunner", "Wind's Grace: -70% run stamina drain"),
                       new TalentDef("dru_traveler", "Wanderer", "Wind's Grace cooldown -10 s")
                    },
                    new[] { // Tier 6
                       new TalentDef("dru_deeproots", "Strangling Roots", "Grasping Roots deals +30% damage"),
                       new TalentDef("dru_wideroots", "Creeping Roots", "Grasping Roots radius +2 m"),
                       new TalentDef("dru_lifethorns", "Life Thorns", "Grasping Roots heals you per enemy hit")
                    },
                    new[] { // Tier 7
                       new TalentDef("dru_embrace", "Heart of the Forest", "Forest's Embrace heals +30%"),
                       new TalentDef("dru_lasting", "Evergreen", "Forest's Embrace regen lasts 20 s"),
                       new TalentDef("dru_lifebinder", "Lifebinder", "+15% health regeneration")
                    },
                    new[] { // Tier 8
                       new TalentDef("dru_yggdrasil", "Yggdrasil's Favor", "Wrath of Yggdrasil heals +50%"),
                       new TalentDef("dru_natureswrath", "Nature's Wrath", "+15% pierce damage, blessings reach +2 m"),
                       new TalentDef("dru_eternal", "Eternal Cycle", "-20% all ability cooldowns")
                    }
                }
            }
        };

        /// <summary>
        /// Alternative-Spec trees for Guardians (Vanguard) and Druids
        /// (Thornweaver). Tiers 2..8 swap in for the specced player; tier 1
        /// stays shared.
        /// </summary>
        public static readonly Dictionary<PlayerClass, TalentDef[][]> AltTiers =
            new Dictionary<PlayerClass, TalentDef[][]>
        {
            {
                PlayerClass.Guardian, new[]
                {
                    new[] { // Tier 2
                        new TalentDef("vg_ferocity", "Ferocity", "+15% blunt damage"),
                        new TalentDef("vg_savagebash", "Savage Bash", "Skull Crusher deals +30% damage"),
                        new TalentDef("vg_warpath", "Warpath", "-20% run stamina drain")
                    },
                    new[] { // Tier 3
                        new TalentDef("gua_wideskjald", "Wide Skjaldborg", "Shield Wall radius +3 m"),
                        new TalentDef("vg_battlecamp", "Battle Camp", "You gain +10% attack inside your Shield Wall"),
                        new TalentDef("gua_swiftwall", "Quick Formation", "Shield Wall cooldown -15 s")
                    },
                    new[] { // Tier 4
                        new TalentDef("gua_longleap", "Long Leap", "Guardian's Leap travels 50% farther"),
                        new TalentDef("gua_heavylanding", "Heavy Landing", "Guardian's Leap deals +40% damage"),
                        new TalentDef("vg_leapfrenzy", "Leaping Frenzy", "Guardian's Leap grants you +15% attack for 10 s")
                    },
                    new[] { // Tier 5
                        new TalentDef("vg_berserkplate", "Berserker Plating", "Iron Bulwark also grants +10% attack"),
                        new TalentDef("gua_extbul", "Tempered Plates", "Iron Bulwark lasts 30 s"),
                        new TalentDef("gua_secondwind", "Second Wind", "Casting Iron Bulwark heals 30 HP")
                    },
                    new[] { // Tier 6
                        new TalentDef("gua_tremor", "Tremor", "Rupture radius +3 m"),
                        new TalentDef("gua_stonefist", "Stonefist", "Rupture deals +30% damage"),
                        new TalentDef("vg_aftershock", "Aftershock", "Rupture strikes again after 1 s at half strength")
                    },
                    new[] { // Tier 7
                        new TalentDef("vg_frenzyfort", "Frenzied Fortress", "Living Fortress grants +25% attack instead of +15%"),
                        new TalentDef("gua_extfort", "Eternal Fortress", "Living Fortress lasts 30 s"),
                        new TalentDef("gua_vigilant", "Vigilant", "+15% health regeneration")
                    },
                    new[] { // Tier 8
                        new TalentDef("gua_hornbreaker", "Hornbreaker", "Horn of War deals +40% damage"),
                        new TalentDef("gua_greathorn", "Great Horn", "Horn of War radius +4 m"),
                        new TalentDef("gua_titan", "Titan of the Hall", "-20% all ability cooldowns")
                    }
                }
            },
            {
                PlayerClass.Druid, new[]
                {
                    new[] { // Tier 2
                        new TalentDef("dru_sharpthorns", "Sharp Thorns", "Thorn Burst deals +30% damage"),
                        new TalentDef("tw_bramble", "Bramble Heart", "+15% poison damage"),
                        new TalentDef("dru_swift", "Swift Sap", "-10% ability cooldowns")
                    },
                    new[] { // Tier 3
                        new TalentDef("dru_longblessing", "Old Growth", "Forest Blessing lasts 20 s"),
                        new TalentDef("dru_inspiring", "Wild Heart", "Forest Blessing grants +25% attack instead of +15%"),
                        new TalentDef("tw_wildblessing", "Wild Blessing", "Forest Blessing also grants you +10% pierce and poison damage")
                    },
                    new[] { // Tier 4
                        new TalentDef("tw_toxicbloom", "Toxic Bloom", "Poison Bloom deals +50% damage"),
                        new TalentDef("dru_widebloom", "Wide Meadow", "Poison Bloom radius +2 m"),
                        new TalentDef("dru_longbloom", "Perennial", "Poison Bloom lasts +6 s")
                    },
                    new[] { // Tier 5
                        new TalentDef("dru_longwind", "Enduring Breeze", "Wind's Grace lasts 30 s"),
                        new TalentDef("dru_windrunner", "Windrunner", "Wind's Grace: -70% run stamina drain"),
                        new TalentDef("tw_predatorwind", "Predator's Wind", "Wind's Grace also grants you +10% attack")
                    },
                    new[] { // Tier 6
                        new TalentDef("dru_deeproots", "Strangling Roots", "Grasping Roots deals +30% damage"),
                        new TalentDef("dru_wideroots", "Creeping Roots", "Grasping Roots radius +2 m"),
                        new TalentDef("dru_lifethorns", "Life Thorns", "Grasping Roots heals 5 HP per enemy hit")
                    },
                    new[] { // Tier 7
                        new TalentDef("tw_fury", "Enduring Fury", "Nature's Fury lasts 20 s"),
                        new TalentDef("tw_widefury", "Sweeping Fury", "Nature's Fury reaches +3 m"),
                        new TalentDef("dru_lifebinder", "Lifebinder", "+15% health regeneration")
                    },
                    new[] { // Tier 8
                        new TalentDef("tw_worldthorn", "World Thorn", "Wrath of Yggdrasil deals +40% damage"),
                        new TalentDef("dru_natureswrath", "Nature's Wrath", "+15% pierce damage, blessings reach +2 m"),
                        new TalentDef("dru_eternal", "Eternal Cycle", "-20% all ability cooldowns")
                    }
                }
            }
        };

        /// <summary>
        /// Full resolved tree of the player: the shared base tier 1 plus the
        /// tiers of the current spec (2..8). Specless classes get the base
        /// 1:1. Trees are cached per class+spec.
        /// </summary>
        private static readonly Dictionary<(PlayerClass, ClassSpec), TalentDef[][]> TreeCache =
            new Dictionary<(PlayerClass, ClassSpec), TalentDef[][]>();

        /// <summary>
        /// Returns the table that stored indices resolve against. It returns null for a class with
        /// no base tree. It returns the base tree itself for specless classes, for any spec other
        /// than Alternative, and when AltTiers has no entry. Otherwise it returns a merged tree,
        /// built once per class and then reused from TreeCache. The merged tree holds references to
        /// the arrays of Trees and AltTiers, so editing the returned arrays would change those
        /// tables as well.
        /// </summary>
        public static TalentDef[][] GetTree(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);
            if (!Trees.TryGetValue(cls, out TalentDef[][] baseTree))
                return null;

            // All three conditions must hold before a merge: the class has specs, the player
            // picked Alternative, and AltTiers has tiers for the class. Example: an
            // Alternative-spec Necromancer has no AltTiers entry, so it gets the plain Necromancer
            // base tree whatever HasSpecs reports.
            if (!SpecSystem.HasSpecs(cls) || SpecSystem.GetSpec(player) != ClassSpec.Alternative
                || !AltTiers.ContainsKey(cls))
                return baseTree;

            // The spec in the key is always Alternative, because only that spec reaches this
            // point. One entry per class is therefore enough, and it is never rebuilt once stored.
            var key = (cls, ClassSpec.Alternative);
            // Later calls return the cached array, so the merge runs at most once per class for
            // the lifetime of the static dictionary.
            if (!TreeCache.TryGetValue(key, out TalentDef[][] built))
            {
                built = new TalentDef[Tiers][];
                // Tier 1 (index 0) comes from the base tree, so both specs share the same first
                // tier and its stored pick keeps its meaning across a spec change.
                built[0] = baseTree[0];
                TalentDef[][] alt = AltTiers[cls];
                // alt[t - 1] is offset by one because the first AltTiers array is tier 2. Example:
                // built[3] (tier 4) is taken from alt[2], the AltTiers tier-4 array.
                for (int t = 1; t < Tiers; t++)
                    built[t] = alt[t - 1];
                TreeCache[key] = built;
            }
            return built;
        }

        /// <summary>
        /// Reports whether any tier index is stored. It reads only the comma-separated store, so
        /// ranks kept by TreeV2 never make it true. A null player or an absent key yields eight -1
        /// values and so false.
        /// </summary>
        public static bool HasAnyChoice(Player player)
        {
            foreach (int c in GetChoices(player))
            {
                if (c >= 0) return true;
            }
            return false;
        }

        /// <summary>Clears the stored picks of the forked spec tiers.</summary>
        public static void ResetForkedTiers(Player player)
        {
            // V2: the spec tree is its own point pool — reset it in place
            // (without this the respec tab would bleed into the new spec).
            TreeV2.ResetSpecTrees(player);

            // Once the spec trees are cleared through TreeV2, TreeV2 classes stop here. For those
            // classes the rest of this class reads TreeV2 ranks instead of the comma-separated
            // store. Other classes go on to clear tiers 2..8 of that store.
            if (TreeV2.IsV2(ClassSystem.GetClass(player))) return;
            int[] choices = GetChoices(player);
            // Index 0 (tier 1) is kept because both specs share it. Tiers 2..8 are cleared because
            // their stored indices would name different talents under the other spec's tree.
            // Example: Guardian tier 2, index 0, is gua_provoker in the base tree but vg_ferocity
            // in the alternative one.
            for (int t = 1; t < Tiers; t++)
                choices[t] = -1;
            // All eight values are written back, so the key is created even if it was absent
            // before. The player must be non-null with custom data: GetChoices tolerates null, but
            // this indexer dereferences it.
            player.m_customData[KeyTalents] = string.Join(",", choices);
        }

        /// <summary>
        /// Falls back to DefaultRespecCostCoins only when the config entry itself is null. A
        /// configured value, including zero, is returned unchanged.
        /// </summary>
        public static int RespecCostCoins => ClassiPlugin.TalentResetCost?.Value ?? DefaultRespecCostCoins;

        /// <summary>
        /// Data record for one synergy. Pool lists the talent ids counted by HasSynergy. Color goes
        /// into a rich-text color tag in BuildSynergySummary. Spec limits the synergy to one spec
        /// on classes that have specs.
        /// </summary>
        public class SynergyDef
        {
            /// <summary>
            /// Key used by HasSynergy, by FlatCooldownReduction and DamageMult through HasSynergy,
            /// and by TreeV2.StoredRank for TreeV2 classes. Lookups take the first entry with a
            /// given id, so ids must stay unique in Synergies.
            /// </summary>
            public string Id;
            public string Name;
            public string Description;
            /// <summary>
            /// Inserted verbatim into a &lt;color=...&gt; tag, so it must be a value Unity rich
            /// text accepts, such as the hex strings used below.
            /// </summary>
            public string Color;
            /// <summary>
            /// HasSynergy returns false for a player of any other class, and both pool lookups
            /// filter on this field.
            /// </summary>
            public PlayerClass Class;
            /// <summary>
            /// Talent ids counted toward the three-talent threshold. For TreeV2 classes HasSynergy
            /// does not read the pool; it reads a stored rank under the synergy id instead.
            /// </summary>
            public string[] Pool;
            /// <summary>
            /// Ignored for specless classes. On classes with specs, HasSynergy and PoolSynergyFor
            /// require it to equal the player's spec exactly.
            /// </summary>
            public ClassSpec Spec;

            /// <summary>
            /// Spec defaults to Classic, so every entry below that omits the argument is a
            /// Classic-spec synergy on classes with specs.
            /// </summary>
            public SynergyDef(string id, string name, string description, string color,
                PlayerClass cls, string[] pool, ClassSpec spec = ClassSpec.Classic)
            {
                Id = id;
                Name = name;
                Description = description;
                Color = color;
                Class = cls;
                Pool = pool;
                Spec = spec;
            }
        }

        /// <summary>
        /// Pool synergies: owning 3 or more talents of one class pool (across all tiers) grants a
        /// named bonus. Pools may overlap (e.g. Lightbringer and Warbanner), so they are checked
        /// independently.
        /// </summary>
        public static readonly SynergyDef[] Synergies =
        {
            new SynergyDef("syn_flamelord", "Flamelord",
                "+10% fire damage, Fireball cooldown -2 s", "#ff8a4a", PlayerClass.Mage,
                new[] { "mage_pyro", "mage_inferno", "mage_cataclysm", "mage_blazing" }),
            new SynergyDef("syn_frostborn", "Frostborn",
                "+10% frost damage, Frost Nova cooldown -3 s", "#7ec8ff", PlayerClass.Mage,
                new[] { "mage_cryo", "mage_splitter", "mage_widenova", "mage_permafrost" }),
            new SynergyDef("syn_bloodrage", "Bloodrage",
                "+5% melee damage, Berserker Fury cooldown -10 s", "#ff6b6b", PlayerClass.Berserker,
                new[] { "bers_heavyimpact", "bers_stonefist", "bers_raging", "bers_razor", "bers_earthbreaker", "bers_warlord" }),
            new SynergyDef("syn_colossus", "Colossus",
                "+10% area on all Berserker abilities", "#e0c070", PlayerClass.Berserker,
                new[] { "bers_warmup", "bers_tremor", "bers_widearc", "bers_cyclone", "bers_titan" }),
            new SynergyDef("syn_plaguelord", "Plaguelord",
                "+10% poison damage, Toxic Cloud +1 wave", "#8ee06a", PlayerClass.Necromancer,
                new[] { "necro_venom", "necro_virulence", "necro_defthands", "necro_miasma", "necro_corrosion", "necro_acidrain", "necro_doubletoxin", "necro_wideblight", "necro_lich" }),
            new SynergyDef("syn_stormlord", "Stormlord",
                "+10% lightning damage, Judgement cooldown -3 s", "#9fd4ff", PlayerClass.Einherjar,
                new[] { "einh_storm", "einh_farsight", "einh_stormherald", "einh_endlessstorm" }),
            new SynergyDef("syn_spearmaster", "Spearmaster",
                "+10% pierce damage, Spear Volley cooldown -2 s", "#ffd27a", PlayerClass.Einherjar,
                new[] { "einh_godspear", "einh_twinspears", "einh_heavypoint", "einh_piercingvolley" }),
            new SynergyDef("syn_lordofbones", "Lord of Bones",
                "+1 max skeleton, Army of the Dead +1 skeleton", "#e8e2c8", PlayerClass.Necromancer,
                new[] { "necro_bonecollector", "necro_ossified", "necro_boneward", "necro_marrow", "necro_overlord", "necro_legion" }),
            new SynergyDef("syn_shieldbrother", "Shieldbrother",
                "+10 armor, Challenge cooldown -3 s", "#c8d2e0", PlayerClass.Guardian,
                new[] { "gua_stalwart", "gua_defiant", "gua_wideskjald", "gua_longskjald", "gua_ironbul", "gua_extbul", "gua_fortress", "gua_extfort" }),
            new SynergyDef("syn_earthshaker", "Earthshaker",
                "+10% blunt damage, Ground Slam cooldown -3 s", "#d9a066", PlayerClass.Guardian,
                new[] { "gua_brawn", "gua_bash", "gua_heavylanding", "gua_tremor", "gua_stonefist", "gua_hornbreaker" }),
            new SynergyDef("syn_lifebloom", "Lifebloom",
                "+10% healing, Regrowth cooldown -3 s", "#a8e6b8", PlayerClass.Druid,
                new[] { "dru_mender", "dru_bloom", "dru_widebloom", "dru_longbloom", "dru_embrace", "dru_lasting", "dru_lifebinder" }),
            new SynergyDef("syn_sanctuary", "Sanctuary",
                "Group blessings reach +1 m, Healing Bloom cooldown -5 s", "#c8e6d8", PlayerClass.Druid,
                new[] { "dru_reach", "dru_vigorous", "dru_longwind", "dru_windrunner", "dru_traveler", "dru_breath" }),
            new SynergyDef("syn_breaker", "Breaker",
                "+10% blunt damage, Skull Crusher cooldown -2 s", "#e6a86a", PlayerClass.Guardian,
                new[] { "vg_ferocity", "vg_savagebash", "gua_heavylanding", "gua_stonefist", "gua_hornbreaker" },
                ClassSpec.Alternative),
            new SynergyDef("syn_shockwave", "Shockwave",
                "Rupture radius +1.5 m and cooldown -3 s", "#d8c890", PlayerClass.Guardian,
                new[] { "gua_wideskjald", "gua_tremor", "vg_aftershock", "gua_greathorn", "vg_frenzyfort" },
                ClassSpec.Alternative),
            new SynergyDef("syn_thornlord", "Thornlord",
                "+10% pierce damage, Thorn Burst cooldown -2 s", "#b8d96a", PlayerClass.Druid,
                new[] { "dru_thorns", "dru_sharpthorns", "dru_deeproots", "dru_wideroots", "dru_lifethorns", "dru_natureswrath", "tw_worldthorn" },
                ClassSpec.Alternative),
            new SynergyDef("syn_venomancer", "Venomancer",
                "+10% poison damage, Poison Bloom lasts +4 s", "#8ec86a", PlayerClass.Druid,
                new[] { "tw_bramble", "tw_wildblessing", "tw_toxicbloom", "tw_predatorwind", "tw_fury", "tw_widefury" },
                ClassSpec.Alternative),
            new SynergyDef("syn_deathlord", "Deathlord",
                "+10% minion damage, Summon Revenant cooldown -2 s", "#c8b8e6", PlayerClass.Necromancer,
                new[] { "ovl_sharpclaws", "ovl_revenantlord", "ovl_fleshmender" },
                ClassSpec.Alternative),
            new SynergyDef("syn_soulbinder", "Soulbinder",
                "Bone Pact lasts +10 s and also heals YOU", "#b8a8d6", PlayerClass.Necromancer,
                new[] { "ovl_darkbond", "ovl_pactfury", "ovl_deathfeast" },
                ClassSpec.Alternative),
            new SynergyDef("syn_runebinder", "Runebinder",
                "Your empowerments last +5 s, Empowering Nova cooldown -3 s", "#9fd4ff", PlayerClass.Mage,
                new[] { "rw_emboldening", "rw_novaheart", "rw_runereach" },
                ClassSpec.Alternative),
            new SynergyDef("syn_wardkeeper", "Wardkeeper",
                "Rune Shield dome +1 m and lasts +10 s", "#7ec8ff", PlayerClass.Mage,
                new[] { "rw_greaterward", "rw_runearmor", "rw_longward" },
                ClassSpec.Alternative),
            new SynergyDef("syn_bloodwhirl", "Bloodwhirl",
                "+10% slash damage, Whirlwind heals you per enemy hit", "#e07070", PlayerClass.Berserker,
                new[] { "sla_edge", "rav_carnage", "rav_endless" },
                ClassSpec.Alternative),
            new SynergyDef("syn_groundbreaker", "Groundbreaker",
                "+10% blunt damage, Fault Line radius +1.5 m", "#d9a066", PlayerClass.Berserker,
                new[] { "rav_faultline", "rav_wideswing", "rav_cataclysm" },
                ClassSpec.Alternative),
            new SynergyDef("syn_lightbringer", "Lightbringer",
                "Your blessings reach +1 m and last +5 s", "#ffe2a8", PlayerClass.Einherjar,
                new[] { "cv_farreach", "cv_lingerblessing", "cv_valorheart" },
                ClassSpec.Alternative),
            new SynergyDef("syn_warbanner", "Warbanner",
                "Valkyrie's Blessing lasts +5 s and inspires allies with +5% attack", "#ffcf6a", PlayerClass.Einherjar,
                new[] { "cv_lingerblessing", "cv_hostenduring", "cv_valkyrieplate" },
                ClassSpec.Alternative),
        };

        /// <summary>All synergies the player currently qualifies for.</summary>
        public static IEnumerable<SynergyDef> ActiveSynergies(Player player)
        {
            // The Where is deferred, so each enumeration re-runs HasSynergy for every entry. The
            // result reflects the picks at the time it is enumerated, not at the time this method
            // is called.
            return Synergies.Where(s => HasSynergy(player, s.Id));
        }

        /// <summary>
        /// Decides whether one synergy, looked up by id, is active. An unknown id, a null player or
        /// a class mismatch gives false. TreeV2 classes read a rank stored under the synergy id.
        /// Other classes need a matching spec (if the class has specs) and at least three held pool
        /// talents.
        /// </summary>
        public static bool HasSynergy(Player player, string synergyId)
        {
            SynergyDef syn = Synergies.FirstOrDefault(s => s.Id == synergyId);
            if (syn == null || player == null || ClassSystem.GetClass(player) != syn.Class)
                return false;

            // For TreeV2 classes a synergy is itself a stored rank, not a count of pool talents,
            // so Pool and Spec are not consulted on this path.
            if (TreeV2.IsV2(syn.Class))
                return TreeV2.StoredRank(player, syn.Id) > 0;

            // Specless classes skip this check, so the Spec value on their synergies has no
            // effect.
            if (SpecSystem.HasSpecs(syn.Class) && SpecSystem.GetSpec(player) != syn.Spec)
                return false;

            // Counts held pool talents through Has, which scans all eight stored tiers. Example: a
            // Classic Guardian holding gua_stalwart (tier 1), gua_wideskjald (tier 3) and
            // gua_extbul (tier 5) owns three Shieldbrother talents and qualifies; two would not.
            // Each tier allows one pick, so two pool ids in the same tier can never both count.
            return syn.Pool.Count(id => Has(player, id)) >= 3;
        }

        /// <summary>
        /// The pool-synergy a given talent belongs to, if any. Used by the modal to show owned
        /// pool talents as "missing" only for the synergy the player is pursuing, instead of
        /// flagging every pool (three at a time) as missing.
        /// </summary>
        public static SynergyDef PoolSynergyOf(PlayerClass cls, string talentId)
        {
            // Ignores spec and returns the first matching entry in table order, so an overlapping
            // pool resolves to the earlier synergy. Example: gua_heavylanding is in both
            // Earthshaker and Breaker; this returns Earthshaker because it comes first. Returns
            // null when no pool of the class holds the id.
            return Synergies.FirstOrDefault(s => s.Class == cls && s.Pool.Contains(talentId));
        }

        /// <summary>Pool synergy of the given talent valid for the player's class and spec.</summary>
        public static SynergyDef PoolSynergyFor(Player player, string talentId)
        {
            // For a class with specs, overlaps are resolved by the player's spec. On a specced
            // Guardian, gua_heavylanding maps to Earthshaker under Classic and to Breaker under
            // Alternative. A player whose spec is None gets null, since every entry here is either
            // Classic or Alternative.
            PlayerClass cls = ClassSystem.GetClass(player);
            if (!SpecSystem.HasSpecs(cls))
                return PoolSynergyOf(cls, talentId);

            ClassSpec spec = SpecSystem.GetSpec(player);
            return Synergies.FirstOrDefault(s => s.Class == cls && s.Spec == spec && s.Pool.Contains(talentId));
        }

        /// <summary>
        /// Parses the stored picks into a fresh eight-element array on each call, so callers may
        /// modify the result without touching the store. A missing player, missing data or missing
        /// key gives all -1.
        /// </summary>
        public static int[] GetChoices(Player player)
        {
            var choices = Enumerable.Repeat(-1, Tiers).ToArray();
            if (player == null || player.m_customData == null)
                return choices;

            if (!player.m_customData.TryGetValue(KeyTalents, out string raw))
                return choices;

            // Split keeps empty entries. "2,,0" leaves tier 2 at -1 and sets tier 3 to 0. Parts
            // past the eighth are ignored, and missing trailing parts stay -1.
            string[] parts = raw.Split(',');
            for (int i = 0; i < Tiers && i < parts.Length; i++)
            {
                // A part that fails to parse stays -1. Parsed values are not range-checked: a
                // stored 7 survives here, and Has filters it out with its length check.
                if (int.TryParse(parts[i], out int v))
                    choices[i] = v;
            }
            return choices;
        }

        /// <summary>Records a tier choice. Ignores out-of-range values.</summary>
        public static void SetChoice(Player player, int tier, int choice)
        {
            // Accepts tiers 0..7 and choices 0..2. A tier that already holds a pick is left
            // unchanged, so changing a pick needs a reset first. Neither the level unlock nor
            // AvailablePoints is checked here; callers enforce both.
            if (tier < 0 || tier >= Tiers || choice < 0 || choice > 2)
                return;
            int[] choices = GetChoices(player);
            if (choices[tier] >= 0)
                return;
            choices[tier] = choice;
            // Rewrites the whole string from the parsed array. As in ResetForkedTiers, the player
            // must be non-null at this point.
            player.m_customData[KeyTalents] = string.Join(",", choices);
        }

        /// <summary>
        /// Full reset. Removing the key makes GetChoices report eight -1 values, and
        /// TreeV2.ResetAll clears the rank-based store. Unlike ResetForkedTiers, this also clears
        /// tier 1.
        /// </summary>
        public static void ResetTalents(Player player)
        {
            player.m_customData.Remove(KeyTalents);
            TreeV2.ResetAll(player);
        }

        /// <summary>Tiers unlocked by level: level 10 → tier 1 ... level 80 → tier 8.</summary>
        public static int UnlockedTiers(Player player)
        {
            // Integer division of the level by 10, clamped to 0..8. Examples: level 9 gives 0,
            // level 35 gives 3, and level 80 or above gives 8. The debug flag opens all eight
            // tiers, but the spec gate below still applies afterwards.
            int tier = Abilities.DebugUnlockAll
                ? Tiers
                : Mathf.Clamp(ClassSystem.GetLevel(player) / 10, 0, Tiers);
            // Spec tiers only open once a spec is chosen.
            if (tier > 1 && SpecSystem.HasSpecs(ClassSystem.GetClass(player))
                && SpecSystem.GetSpec(player) == ClassSpec.None)
                return 1;
            // Example of the gate: a level-47 player of a class with specs and spec None gets 1
            // instead of 4. Below level 20 the result is at most 1, so the gate changes nothing
            // there.
            return tier;
        }

        /// <summary>
        /// Unspent points. TreeV2 classes defer entirely to TreeV2's pools; a hybrid adds its class
        /// and spec pools. All other classes get one point per unlocked tier, minus the unlocked
        /// tiers that already hold a pick.
        /// </summary>
        public static int AvailablePoints(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);

            // V2 (Mage, Berserker): a one-tree class has only its class
            // track; hybrids show class and (chosen) spec pools separately.
            if (TreeV2.IsSingle(cls))
                return TreeV2.SinglePointsAvailable(player);
            if (TreeV2.IsV2(cls))
                return TreeV2.ClassPointsAvailable(player) + TreeV2.SpecPointsAvailable(player);

            int unlocked = UnlockedTiers(player);
            int[] choices = GetChoices(player);
            int used = 0;
            // Only picks in unlocked tiers are counted. A pick left in a tier that is no longer
            // unlocked, for example after the spec gate drops the count to 1, does not reduce the
            // result. Example: level 30 with choices [1,-1,2,...] gives 3 unlocked and 2 used, so
            // 1 point is available.
            for (int t = 0; t < unlocked; t++)
            {
                if (choices[t] >= 0) used++;
            }
            // Never negative, since used cannot exceed unlocked.
            return unlocked - used;
        }

        /// <summary>
        /// TreeV2 classes answer from ranks. Other classes resolve each stored index through
        /// GetTree, so the same stored index can name different talents under different specs.
        /// </summary>
        public static bool Has(Player player, string talentId)
        {
            if (player == null)
                return false;

            // V2: any committed rank counts, so Has(id) reads public on/off.
            if (TreeV2.IsV2(ClassSystem.GetClass(player)))
                return TreeV2.StoredRank(player, talentId) > 0;

            // Null means the class has no base entry in Trees, so no talent can be held.
            TalentDef[][] tree = GetTree(player);
            if (tree == null)
                return false;

            int[] choices = GetChoices(player);
            // All eight tiers are scanned, not only the unlocked ones. A pick stays in effect even
            // if the level-based unlock later shrinks.
            for (int t = 0; t < Tiers; t++)
            {
                int c = choices[t];
                // The length check skips stored indices that name no talent, such as a hand-edited
                // 5, instead of throwing.
                if (c >= 0 && c < tree[t].Length && tree[t][c].Id == talentId)
                    return true;
            }
            return false;
        }

        /// <summary>Rank of a talent: V2 stepper value, else 1/0 picked.</summary>
        public static int Rank(Player player, string talentId)
        {
            if (player == null)
                return 0;
            PlayerClass cls = ClassSystem.GetClass(player);
            // TreeV2 classes get the stored rank directly, so the value can be any rank TreeV2
            // keeps, not just 0 or 1.
            if (TreeV2.IsV2(cls))
                return TreeV2.StoredRank(player, talentId);
            // A picked talent with no TreeV2 definition counts as rank 1. With a definition it
            // counts as that definition's MaxRanks, so rank-scaled formulas treat a single pick as
            // fully ranked.
            if (!Has(player, talentId)) return 0;
            // A picked V1 talent with a V2 definition counts with its full rank count.
            TalentNode def = TreeV2.FindDef(cls, talentId);
            return def == null ? 1 : def.MaxRanks;
        }

        /// <summary>Returns <paramref name="multiplier"/> if the talent is picked, else 1.</summary>
        public static float Mult(Player player, string talentId, float multiplier)
        {
            // When the player is null, the class check uses default(PlayerClass). On the
            // non-TreeV2 path, Has then returns false and the result is 1.
            PlayerClass cls = player != null ? ClassSystem.GetClass(player) : default(PlayerClass);
            if (TreeV2.IsV2(cls))
            {
                TalentNode def = TreeV2.FindDef(cls, talentId);
                // An id with no TreeV2 definition for the class has no effect on TreeV2 classes,
                // even if the same id appears in Trees.
                if (def == null) return 1f;
                int rank = TreeV2.StoredRank(player, talentId);
                // Interpolates linearly from no effect to the full multiplier by the fraction of
                // ranks held. Example: multiplier 0.8 with MaxRanks 4 at rank 2 gives 1 + (-0.2) *
                // 2 / 4 = 0.9, and rank 0 gives 1. The float factor is evaluated first, so the
                // division is never integer division.
                return 1f + (multiplier - 1f) * rank / def.MaxRanks;
            }
            // All or nothing here: a held talent applies the whole multiplier.
            return Has(player, talentId) ? multiplier : 1f;
        }

        /// <summary>Ability cooldown multiplier from cooldown-reduction talents.</summary>
        public static float CooldownMultiplier(Player player)
        {
            // Factors combine by product, not sum. Holding mage_swift and mage_chrono gives 0.9 *
            // 0.8 = 0.72, a 28% cut rather than 30%. An id the player does not hold contributes 1,
            // so ids from other classes leave the product unchanged.
            float m = 1f;
            // Mage V2
            m *= Mult(player, "mage_swift", 0.9f);
            m *= Mult(player, "mage_chrono", 0.8f);
            // Necro V2
            m *= Mult(player, "necro_swiftdeath", 0.9f);
            m *= Mult(player, "nec_eternal", 0.8f);
            // Einherjar V2
            m *= Mult(player, "einh_swiftwings", 0.9f);
            m *= Mult(player, "einh_ascendant", 0.8f);
            // Guardian V2
            m *= Mult(player, "gua_titan", 0.8f);
            // Druid V2
            m *= Mult(player, "dru_swift", 0.9f);
            m *= Mult(player, "dru_eternal", 0.8f);
            // Einherjar Valkyrie V2
            m *= Mult(player, "cv_devotion", 0.9f);
            // Einherjar Rune Warden V2
            m *= Mult(player, "rw_clarity", 0.9f);
            // Necro spec trees
            m *= Mult(player, "plg_swiftrot", 0.9f);
            m *= Mult(player, "ovl_command", 0.9f);
            // Ranger: each tempo rank cuts cooldowns by 2%, at most 25%.
            if (ClassSystem.GetClass(player) == PlayerClass.Ranger)
            {
                // Ranger tempo ranks are summed across six ids and applied as one factor. Example:
                // 5 ranks give 1 - 0.1 = 0.9. 13 ranks would give 0.74 and are clamped to 0.75.
                // The cap covers tempo alone; it is multiplied on top of the factors above.
                int tempo = Rank(player, "de_tempo") + Rank(player, "arb_tempo")
                    + Rank(player, "pf_tempo") + Rank(player, "vm_tempo")
                    + Rank(player, "tr_tempo") + Rank(player, "fal_tempo");
                m *= Mathf.Clamp(1f - 0.02f * tempo, 0.75f, 1f);
            }
            // Every factor in this method is at most 1, so the result never exceeds 1.
            return m;
        }

        /// <summary>Flat cooldown reduction (seconds) for one spell, from talents.</summary>
        public static float FlatCooldownReduction(Player player, string spellName)
        {
            // Ranger V2 (parallel system)
            if (ClassSystem.GetClass(player) == PlayerClass.Ranger)
                return Abilities.RangerCooldownReduction(player, spellName);
            // Matches the spell's display name exactly and case-sensitively; an unlisted or
            // misspelled name falls through to default and gets 0. The result is in seconds. It
            // sums fixed bonuses for held talents or active synergies and per-rank steps taken
            // from Rank. Cases that return 0f keep the name listed with no reduction.
            switch (spellName)
            {
                // Berserker
                case "War Cry":
                    return 0f;
                // Berserker V2
                case "Crushing Blow":
                    // Has-based entries give the full amount for any nonzero TreeV2 rank, unlike
                    // the Rank-based entries, which scale with each rank.
                    return Has(player, "cr_notable") ? 1f : 0f;
                case "Cleave":
                    return Has(player, "re_notable") ? 1f : 0f;
                case "Iron Skin":
                    return Has(player, "jug_relentless") ? 10f : 0f;
                case "Rend":
                    // Multiplying by 1f turns the integer rank into seconds; each rank removes one
                    // second.
                    return Rank(player, "rv_ruptfocus") * 1f;
                case "Bloodbath":
                    return Rank(player, "rv_bathfocus") * 5f;
                case "Execute":
                    return 0f;
                case "Rampage":
                    return Rank(player, "ra_rampfocus") * 5f;
                case "Cataclysm":
                    return Rank(player, "ea_catafocus") * 5f;
                // Necromancer V2
                case "Ooze Bomb":
                    return Has(player, "pl_notable") ? 1f : 0f;
                case "Toxic Cloud":
                    return Rank(player, "pes_cloudfocus") * 2f;
                case "Plague Nova":
                    return 0f;
                case "Pandemic":
                    return Rank(player, "pes_panfocus") * 5f;
                case "Plague Bolt":
                    return Rank(player, "bli_boltfocus") * 1f;
                case "Corrode":
                    return 0f;
                case "Putrid Rain":
                    return Rank(player, "bli_rainfocus") * 2f;
                case "Life Drain":
                    return Has(player, "sp_notable") ? 1f : 0f;
                case "Spectral Wave":
                    return Rank(player, "ban_wavefocus") * 2f;
                case "Soul Rip":
                    return 0f;
                case "Death Coil":
                    return Rank(player, "rea_coilfocus") * 5f;
                case "Wail":
                    return Has(player, "ban_notable") ? 2f : 0f;
                case "Spirit Nova":
                    return 0f;
                case "Spectral Storm":
                    return Rank(player, "ban_stormfocus") * 5f;
                case "Summon Revenant":
                    return Rank(player, "dk_swiftsummon") * 2f;
                case "Summon Skeleton":
                    // Two rank sources add: 2 ranks of bn_summonfocus plus 1 of bl_summonfocus
                    // remove 3 s.
                    return Rank(player, "bn_summonfocus") * 1f + Rank(player, "bl_summonfocus") * 1f;
                case "Bone Storm":
                    return Rank(player, "bl_stormfocus") * 5f;
                case "Death Pact":
                    return Rank(player, "dk_pactfocus") * 5f;
                // Shapeshifting and beast abilities
                case "Wolf Form":
                // Case labels with no body share the next return, so all three forms read the same
                // rank.
                case "Bear Form":
                case "Raven Form":
                    return Rank(player, "ws_swiftshift") * 1f;
                case "Blood Moon":
                    return Rank(player, "ww_moonfocus") * 5f;
                case "Feral Charge":
                    return Rank(player, "wb_rampfocus") * 5f;
                case "War Song":
                    return Rank(player, "sk_warfocus") * 5f;
                case "Summon Bear":
                case "Summon Wolf":
                    return Rank(player, "bm_summonfocus") * 1f;
                case "Call of the Wild":
                    return Rank(player, "bm_callfocus") * 5f;
                // Mage
                case "Fireball":
                    // Synergy and rank bonuses add. Flamelord active plus 2 ranks of mg_kindling
                    // gives 2 + 2 = 4 s. The int rank is widened to float in the sum.
                    return (HasSynergy(player, "syn_flamelord") ? 2f : 0f) + Rank(player, "mg_kindling");
                case "Frost Nova":
                    return HasSynergy(player, "syn_frostborn") ? 3f : 0f;
                case "Empowering Nova":
                    return HasSynergy(player, "syn_runebinder") ? 3f : 0f;
                case "Lightning Bolt":
                    return Rank(player, "dst_arc") * 1f;
                case "Ice Shards":
                    return Rank(player, "fr_shardfocus") * 1f;
                case "Glacial Spike":
                    return Rank(player, "cry_spikefocus") * 1f;
                case "Blizzard":
                    return Rank(player, "cry_blizzfocus") * 2f;
                case "Absolute Zero":
                    return Rank(player, "cry_zerofocus") * 5f;
                case "Winter's Grasp":
                    return Rank(player, "fw_graspfocus") * 2f;
                case "Fimbulwinter":
                    return Rank(player, "fw_fimbulfocus") * 5f;
                case "Chain Lightning":
                    return Rank(player, "st_chainfocus") * 1f;
                case "Lightning Storm":
                    // Example: 3 ranks of st_stormfocus with st_stormlord held give 6 + 5 = 11 s.
                    return Rank(player, "st_stormfocus") * 2f + (Has(player, "st_stormlord") ? 5f : 0f);
                case "Wrath of Thor":
                    return Rank(player, "st_wrathfocus") * 5f;
                case "Blink":
                    return Rank(player, "tm_blinkfocus") * 1f;
                case "Ball Lightning":
                    return Rank(player, "tm_ballfocus") * 2f;
                case "Eye of the Storm":
                    return Rank(player, "tm_eyefocus") * 5f;
                case "Ring of Fire":
                    return Rank(player, "dst_ring") * 2f;
                case "Flame Wave":
                    return Rank(player, "pyr_wavefocus") * 1f;
                case "Pillar of Flame":
                    return Rank(player, "pyr_pillarfocus") * 2f;
                case "Summon Magma Elemental":
                    return Rank(player, "smn_elementalfocus") * 3f;
                case "Meteor Shower":
                case "Wrath of the Gods":
                    return Rank(player, "dst_annihilation") * 5f;
                case "Rune Shield":
                case "Greater Rune Shield":
                    // Both Rune Shield names share one total. The two flags stack to 20 s when
                    // both are held.
                    return (Has(player, "rw_swiftrunes") ? 10f : 0f) + (Has(player, "fw_wardkeeper") ? 10f : 0f);
                case "Storm of Runes":
                    return Rank(player, "rw_swiftstorm") * 2f;
                // Berserker
                case "Berserker Fury":
                    return Has(player, "ra_bloodrage") ? 10f : 0f;
                case "Whirlwind":
                    return 0f;
                case "Seismic Blow":
                    return (Has(player, "ea_groundbreaker") ? 3f : 0f) + Rank(player, "ea_seisfocus") * 2f;
                case "Titanic Slam":
                    return Rank(player, "jug_slamfocus") * 5f;
                case "Charge":
                    // Ranks are summed before scaling, so 1 + 2 ranks give 6 s.
                    return (Rank(player, "ra_chargefocus") + Rank(player, "la_chargefocus")) * 2f;
                // Spear and hunting abilities
                case "Spear Throw":
                    return (Has(player, "hu_notable") ? 1f : 0f) + (Has(player, "la_spearmaster") ? 1f : 0f);
                case "Impale":
                    return 0f;
                case "Spear Storm":
                    return Rank(player, "la_stormfocus") * 5f;
                case "Pounce":
                    return (Has(player, "wh_bloodhunt") ? 1f : 0f) + Rank(player, "wh_pouncefocus");
                case "Rapid Throw":
                    return 0f;
                case "Wild Hunt":
                    return Rank(player, "wh_huntfocus") * 5f;
                // Einherjar
                case "Judgement":
                    return (HasSynergy(player, "syn_stormlord") ? 3f : 0f) + Rank(player, "stc_thunderstorm");
                case "Spear Volley":
                    return (HasSynergy(player, "syn_spearmaster") ? 2f : 0f) + Rank(player, "stc_swiftvolley");
                case "Spear of the Gods":
                    // Three rank sources at one second each, with no scaling factor; the int sum
                    // is returned as float.
                    return Rank(player, "stc_swiftspear") + Rank(player, "spr_spearfocus") + Rank(player, "spm_spearfocus");
                case "Thunderbolt":
                    return Rank(player, "sto_boltfocus") + Rank(player, "thu_boltfocus");
                case "Thunderclap":
                    return Rank(player, "thu_clapfocus") * 2f;
                case "Thunderstorm":
                    return Rank(player, "shr_stormfocus") * 3f;
                case "Skyfall Spears":
                    return Rank(player, "spm_skyfocus") * 5f;
                case "Battle Blessing":
                case "Valkyrie's Blessing":
                    return (HasSynergy(player, "syn_lightbringer") ? 3f : 0f) + Rank(player, "cv_swiftblessing") * 2f;
                case "Aegis of Valhalla":
                case "Aegis of the Host":
                    return Rank(player, "cv_swiftaegis") * 5f;
                case "Honor Guard":
                case "Call the Fallen":
                    return Has(player, "cv_swifthonor") ? 3f : 0f;
                case "Ragnarök":
                    // The case label contains a non-ASCII ö, so callers must pass exactly the same
                    // string. Five rank sources at 5 s each are summed, then scaled.
                    return (Rank(player, "stc_endless") + Rank(player, "thu_ragfocus") + Rank(player, "shr_ragfocus")
                        + Rank(player, "vk_ragfocus") + Rank(player, "vlk_ragfocus")) * 5f;
                case "Soul Spear":
                    return Rank(player, "her_spearfocus") * 1f;
                case "Wail of the Fallen":
                    return Rank(player, "her_wailfocus") * 2f;
                case "Legion of Valhalla":
                    return Rank(player, "her_legionfocus") * 5f;
                // Guardian
                case "Shield Wall": // -15 s quick formation
                    // Example: gua_swiftwall plus 2 ranks of blw_livingwall give 15 + 20 = 35 s.
                    return (Has(player, "gua_swiftwall") ? 15f : 0f) + Rank(player, "blw_livingwall") * 10f;
                case "Challenge": // -3 s shieldbrother, -3 s provocation
                    return (HasSynergy(player, "syn_shieldbrother") ? 3f : 0f) + (Has(player, "blw_provocation") ? 3f : 0f);
                case "Guardian's Leap":
                    return Has(player, "gua_quickleap") ? 3f : 0f;
                case "Assault Leap":
                    // Repeats Guardian's Leap's 3 s and can add another 3 s, for 6 s at most.
                    return (Has(player, "gua_quickleap") ? 3f : 0f) + (Has(player, "vg_swiftassault") ? 3f : 0f);
                case "Gjallarhorn":
                case "Horn of War":
                    // Gjallarhorn and Horn of War share one total: a flat 10 s plus three rank
                    // sources at 5 s each.
                    return (Has(player, "gua_horncall") ? 10f : 0f)
                        + Rank(player, "wrd_hornfocus") * 5f + Rank(player, "snt_hornfocus") * 5f + Rank(player, "wbr_hornfocus") * 5f;
                case "Shield Bash":
                    return Rank(player, "gb_bashfocus") * 1f;
                case "Iron Bulwark":
                    return Rank(player, "snt_bulwarkfocus") * 5f;
                case "Earthbreaker":
                    return Rank(player, "cru_earthfocus") * 5f;
                case "Smite":
                    return Rank(player, "lbr_smitefocus") * 1f;
                case "Lay on Hands":
                    return Rank(player, "tmp_handfocus") * 1f;
                case "Beacon of Light":
                    return Rank(player, "tmp_beaconfocus") * 5f;
                case "Wrath of Light":
                    return Rank(player, "lbr_wrathfocus") * 5f;
                case "Ground Slam": // -5 s quick stomp, -3 s earthshaker, -3 s shockwave
                    // Shockwave also lowers Rupture below. Quick Stomp and both synergies can
                    // stack to 11 s here.
                    return (Has(player, "gua_quickstomp") ? 5f : 0f) + (HasSynergy(player, "syn_earthshaker") ? 3f : 0f)
                        + (HasSynergy(player, "syn_shockwave") ? 3f : 0f);

                // Druid
                case "Regrowth": // -3 s lifebloom, -3 s quick restoration
                    // Five sources stack. With both flags held and 1 rank in each of the three
                    // rank ids, the total is 3 + 3 + 2 + 1 + 1 = 10 s.
                    return (HasSynergy(player, "syn_lifebloom") ? 3f : 0f) + (Has(player, "lk_swiftmend") ? 3f : 0f)
                        + Rank(player, "dru_growth") * 2f + Rank(player, "lif_regrowfocus") * 1f + Rank(player, "gk_regrowfocus") * 1f;
                case "Thorn Sap":
                    return Rank(player, "dru_growth") * 2f;
                case "Thorn Burst":
                    return (HasSynergy(player, "syn_thornlord") ? 2f : 0f) + Rank(player, "dru_sap") * 1f
                        + Rank(player, "tw_quickthorns") * 1f;
                case "Wind's Grace":
                    return Has(player, "dru_traveler") ? 10f : 0f;
                case "Grasping Roots":
                    return Has(player, "dru_entangle") ? 3f : 0f;
                case "Healing Bloom":
                    return (HasSynergy(player, "syn_sanctuary") ? 5f : 0f) + (Has(player, "lk_capstone") ? 10f : 0f)
                        + (Has(player, "lif_notable") ? 3f : 0f);
                case "Tranquility":
                    return Rank(player, "lif_tranfocus") * 5f;
                case "Barkward":
                    return Rank(player, "gk_barkfocus") * 5f;

                // Guardian Skjaldmö V2
                case "Skull Crusher":
                    // Breaker gives a flat 2 s; each rank of the two rank ids adds one more
                    // second.
                    return (HasSynergy(player, "syn_breaker") ? 2f : 0f) + Rank(player, "vg_relentless") * 1f + Rank(player, "van_crushfocus") * 1f;
                case "Rupture":
                    return HasSynergy(player, "syn_shockwave") ? 3f : 0f;
                default:
                    // Any name not listed above gets no flat reduction.
                    return 0f;
            }
        }

        /// <summary>Ability stamina cost multiplier from efficiency talents.</summary>
        public static float StaminaCostMultiplier(Player player)
        {
            // Product of cost factors. mage_glass at 1.2 is the only factor above 1, so holding it
            // alone raises costs by 20%. Example: mage_glass with mage_godspark gives 1.2 * 0.7 =
            // 0.84.
            float m = 1f;
            // Mage: -20% per element efficiency node; Glass Cannon adds
            // a 20% cost penalty.
            m *= Mult(player, "pyr_efficient", 0.8f) * Mult(player, "smn_efficient", 0.8f)
                * Mult(player, "cry_efficient", 0.8f) * Mult(player, "fw_efficient", 0.8f)
                * Mult(player, "st_efficient", 0.8f) * Mult(player, "tm_efficient", 0.8f);
            m *= Mult(player, "mage_glass", 1.2f);
            m *= Mult(player, "mage_godspark", 0.7f);
            m *= Mult(player, "fb_burningsoul", 0.95f);
            m *= Mult(player, "dru_breath", 0.8f);
            m *= Mult(player, "gua_warstamina", 0.79f);
            m *= Mult(player, "lk_focus", 0.9f);
            // rs_notable uses Has, so it gives a flat 10% cut at any nonzero rank instead of
            // scaling with rank like the Mult terms.
            m *= Mult(player, "lif_focus", 0.95f) * Mult(player, "gk_focus", 0.95f)
                * (Has(player, "rs_notable") ? 0.9f : 1f);
            m *= Mult(player, "nec_scholar", 0.85f);
            m *= Mult(player, "plg_focus", 0.9f);
            m *= Mult(player, "sla_focus", 0.9f);
            m *= Mult(player, "einh_thrift", 0.86f);
            m *= Mult(player, "rw_focus", 0.86f);
            m *= Mult(player, "cv_bounty", 0.86f);
            // Ranger: economy ranks combine to at most -45%.
            if (ClassSystem.GetClass(player) == PlayerClass.Ranger)
            {
                int b = Rank(player, "rng_mark_economy") + Rank(player, "rng_skirm_economy")
                    + Rank(player, "rng_wild_economy");
                // Ranger economy: b counts the three path ranks at 5% each and s the six spec
                // ranks at 4% each. They combine additively inside one factor.
                int s = Rank(player, "de_economy") + Rank(player, "arb_economy")
                    + Rank(player, "pf_economy") + Rank(player, "vm_economy")
                    + Rank(player, "tr_economy") + Rank(player, "fal_economy");
                // Clamped to 0.55..1. Example: b = 3 and s = 4 give 1 - 0.15 - 0.16 = 0.69. b = 3
                // and s = 8 would give 0.53 and are held at 0.55.
                m *= Mathf.Clamp(1f - 0.05f * b - 0.04f * s, 0.55f, 1f);
            }
            return m;
        }

        /// <summary>True if the player holds a spec capstone (own slot-8 talent).</summary>
        public static bool HasCapstone(Player player)
        {
            // TreeV2 classes delegate. Other classes treat any stored pick at index Tiers - 1
            // (tier 8) as the capstone, whether or not the level currently unlocks that tier.
            if (player == null)
                return false;
            if (TreeV2.IsV2(ClassSystem.GetClass(player)))
                return TreeV2.HasCapstone(player);
            return GetChoices(player)[Tiers - 1] >= 0;
        }

        /// <summary>Heal-spell multiplier from healing talents and the Lifebloom synergy.</summary>
        public static float HealMult(Player player)
        {
            // Three stages multiply: the Lifebloom synergy factor of 1.1, a separate lk_soothing
            // factor, and one additive sum of all remaining bonuses.
            float m = HasSynergy(player, "syn_lifebloom") ? 1.1f : 1f;
            m *= 1f + 0.05f * Rank(player, "lk_soothing");
            // These bonuses add inside a single factor rather than multiplying. Example: 3 ranks
            // of rs_mending plus rs_notable give 1 + 0.12 + 0.15 = 1.27. With Lifebloom active the
            // total is 1.1 * 1.27 = 1.397.
            m *= 1f + 0.04f * Rank(player, "rs_mending") + 0.03f * Rank(player, "lif_grace")
                + 0.03f * Rank(player, "gk_growth")
                + (Has(player, "rs_notable") ? 0.15f : 0f)
                + (Has(player, "lif_notable") ? 0.10f : 0f)
                + (Has(player, "gk_notable") ? 0.10f : 0f)
                + (Has(player, "lif_capstone") ? 0.20f : 0f)
                + (Has(player, "gk_capstone") ? 0.15f : 0f)
                // — Paladin + Champion heal
                + 0.04f * Rank(player, "pal_faith") + 0.03f * Rank(player, "tmp_faith")
                + (Has(player, "pal_notable") ? 0.15f : 0f) + (Has(player, "tmp_notable") ? 0.10f : 0f)
                + (Has(player, "tmp_capstone") ? 0.20f : 0f);
            // Alt-Spec outgoing penalty: only positive healing is dampened; mana drain is unchanged.
            if (ClassSystem.GetClass(player) == PlayerClass.Druid && SpecSystem.IsAlternative(player))
                m *= 0.5f;
            // Example: an Alternative-spec Druid with the 1.397 total above ends at about 0.70,
            // below untalented healing.
            return m;
        }

        /// <summary>Outgoing damage multiplier for a given element from talents and synergies.</summary>
        public static float DamageMult(Player player, string element)
        {
            // Element names are the lowercase strings matched by the switches below. An unknown
            // name matches neither switch and gets only the spec penalty.
            if (player == null)
                return 1f;

            float m = 1f;

            PlayerClass cls = ClassSystem.GetClass(player);
            // Alternative-spec Necromancers and Einherjar take a 20% penalty on every element
            // before any bonus, so talents scale the reduced base. Example: 0.8 * 1.15 is 0.92,
            // still below 1.
            if ((cls == PlayerClass.Necromancer || cls == PlayerClass.Einherjar)
                && SpecSystem.IsAlternative(player))
                m *= 0.8f;

            switch (element)
            {
                case "fire":
                    // Each Mult gives 1 unless held, so only the player's own talents change the
                    // product. The synergy factor is applied after it.
                    m *= Mult(player, "mage_pyro", 1.15f)
                        * Mult(player, "dst_firepower", 1.15f)
                        * Mult(player, "fb_burningsoul", 1.1f)
                        * Mult(player, "smn_emberbond", 1.12f)
                        * Mult(player, "pyr_capstone", 1.2f);
                    if (HasSynergy(player, "syn_flamelord")) m *= 1.1f;
                    break;
                case "frost":
                    m *= Mult(player, "mage_cryo", 1.15f) * Mult(player, "fr_frozenheart", 1.1f)
                        * Mult(player, "dst_deepfreeze", 1.15f)
                        * Mult(player, "cry_shatter", 1.15f) * Mult(player, "fw_coldblood", 1.15f)
                        * Mult(player, "fw_wardkeeper", 1.1f) * Mult(player, "cry_capstone", 1.2f);
                    if (HasSynergy(player, "syn_frostborn")) m *= 1.1f;
                    break;
                case "lightning":
                    // vk_notable and vk_capstone also appear under pierce, so each boosts both
                    // elements.
                    m *= Mult(player, "mage_fulm", 1.15f) * Mult(player, "einh_storm", 1.15f)
                        * Mult(player, "lt_stormsoul", 1.1f)
                        * Mult(player, "stc_shocklord", 1.12f)
                        * Mult(player, "st_charged", 1.15f) * Mult(player, "tm_charged", 1.15f)
                        * Mult(player, "st_stormlord", 1.1f)
                        * Mult(player, "st_capstone", 1.2f) * Mult(player, "tm_capstone", 1.2f)
                        * Mult(player, "sto_charge", 1.16f) * Mult(player, "sto_notable", 1.1f)
                        * Mult(player, "thu_bolt", 1.15f) * Mult(player, "thu_notable", 1.1f)
                        * Mult(player, "thu_capstone", 1.2f)
                        * Mult(player, "shr_bolt", 1.15f) * Mult(player, "shr_notable", 1.1f)
                        * Mult(player, "shr_capstone", 1.2f)
                        * Mult(player, "vk_notable", 1.1f) * Mult(player, "vk_capstone", 1.2f);
                    if (HasSynergy(player, "syn_stormlord")) m *= 1.1f;
                    break;
                case "blunt":
                    // Example: a Guardian with gua_brawn picked and Earthshaker active gets 1.15 *
                    // 1.1 = 1.265 here, before the warlord factor in the second switch.
                    m *= Mult(player, "gua_brawn", 1.15f)
                        * Mult(player, "vg_ferocity", 1.15f)
                        * Mult(player, "cr_crush", 1.15f) * Mult(player, "cr_notable", 1.1f)
                        * Mult(player, "jug_might", 1.15f)
                        * Mult(player, "jug_relentless", 1.1f)
                        * Mult(player, "ea_quake", 1.15f) * Mult(player, "ea_groundbreaker", 1.1f)
                        * Mult(player, "jug_capstone", 1.2f) * Mult(player, "ea_capstone", 1.2f);
                    // On a Guardian with specs, Earthshaker needs the Classic spec and Breaker the
                    // Alternative one, so at most one of these two factors applies there.
                    if (HasSynergy(player, "syn_earthshaker")) m *= 1.1f;
                    if (HasSynergy(player, "syn_breaker")) m *= 1.1f;
                    // — Berserker trees
                    m *= Mult(player, "van_might", 1.16f) * Mult(player, "van_notable", 1.1f)
                        * Mult(player, "cru_might", 1.12f) * Mult(player, "cru_notable", 1.1f)
                        * Mult(player, "cru_capstone", 1.2f)
                        * Mult(player, "wbr_might", 1.15f) * Mult(player, "wbr_notable", 1.1f)
                        * Mult(player, "wbr_capstone", 1.2f);
                    break;
                case "slash":
                    m *= Mult(player, "re_edge", 1.15f) * Mult(player, "re_notable", 1.1f)
                        * Mult(player, "rv_edge", 1.15f) * Mult(player, "rv_bloodwhirl", 1.1f)
                        * Mult(player, "ra_savage", 1.15f) * Mult(player, "ra_bloodrage", 1.1f)
                        * Mult(player, "rv_capstone", 1.2f) * Mult(player, "ra_capstone", 1.2f);
                    break;
                case "pierce":
                    // Ranger path and spec ids multiply with each other and with every other id
                    // here. Two 1.16 path powers alone give 1.3456.
                    m *= Mult(player, "einh_godspear", 1.15f)
                        * Mult(player, "dru_thorns", 1.15f) * Mult(player, "dru_natureswrath", 1.15f)
                        * Mult(player, "tw_savagery", 1.12f) * Mult(player, "stc_stormrider", 1.12f)
                        * Mult(player, "hu_point", 1.15f) * Mult(player, "hu_notable", 1.1f)
                        * Mult(player, "la_pierce", 1.15f) * Mult(player, "la_spearmaster", 1.1f)
                        * Mult(player, "wh_pierce", 1.15f) * Mult(player, "wh_bloodhunt", 1.1f)
                        * Mult(player, "la_capstone", 1.2f) * Mult(player, "wh_capstone", 1.2f)
                        * Mult(player, "spr_point", 1.16f) * Mult(player, "spr_notable", 1.1f)
                        * Mult(player, "spm_point", 1.12f) * Mult(player, "spm_notable", 1.1f)
                        * Mult(player, "spm_capstone", 1.2f)
                        * Mult(player, "vk_point", 1.12f) * Mult(player, "vk_might", 1.12f)
                        * Mult(player, "vk_notable", 1.1f) * Mult(player, "vk_capstone", 1.2f)
                        // Ranger: each focus path amplifies all pierce
                        * Mult(player, "rng_mark_power", 1.16f) * Mult(player, "rng_skirm_power", 1.16f)
                        * Mult(player, "rng_wild_power", 1.16f)
                        * Mult(player, "de_power", 1.15f) * Mult(player, "arb_power", 1.15f)
                        * Mult(player, "pf_power", 1.15f) * Mult(player, "vm_power", 1.15f)
                        * Mult(player, "tr_power", 1.15f) * Mult(player, "fal_power", 1.15f)
                        * Mult(player, "de_notable", 1.1f) * Mult(player, "arb_notable", 1.1f)
                        * Mult(player, "pf_notable", 1.1f) * Mult(player, "vm_notable", 1.1f)
                        * Mult(player, "tr_notable", 1.1f) * Mult(player, "fal_notable", 1.1f)
                        * Mult(player, "de_capstone", 1.2f) * Mult(player, "arb_capstone", 1.2f)
                        * Mult(player, "pf_capstone", 1.2f) * Mult(player, "vm_capstone", 1.2f)
                        * Mult(player, "tr_capstone", 1.2f) * Mult(player, "fal_capstone", 1.2f);
                    // These two synergies belong to different classes, so a single player gets at
                    // most one of them.
                    if (HasSynergy(player, "syn_spearmaster")) m *= 1.1f;
                    if (HasSynergy(player, "syn_thornlord")) m *= 1.1f;
                    break;
                case "poison":
                    m *= Mult(player, "tw_bramble", 1.15f) * Mult(player, "dru_thornskin", 1.1f)
                        * Mult(player, "tw_virulence", 1.12f)
                        * Mult(player, "pl_venom", 1.15f) * Mult(player, "pl_notable", 1.1f)
                        * Mult(player, "pes_pest", 1.15f) * Mult(player, "pes_notable", 1.1f)
                        * Mult(player, "bli_blight", 1.15f) * Mult(player, "bli_notable", 1.1f)
                        * Mult(player, "pes_capstone", 1.2f) * Mult(player, "bli_capstone", 1.2f);
                    // Venomancer is an Alternative-spec Druid synergy, so it applies here only to
                    // that spec on the non-TreeV2 path.
                    if (HasSynergy(player, "syn_venomancer")) m *= 1.1f;
                    break;
                case "spirit":
                    m *= Mult(player, "einh_soul", 1.15f) * Mult(player, "stc_soulspear", 1.12f)
                        * Mult(player, "sp_spirit", 1.15f) * Mult(player, "sp_notable", 1.1f)
                        * Mult(player, "rea_reap", 1.15f) * Mult(player, "rea_notable", 1.1f)
                        * Mult(player, "ban_wail", 1.15f) * Mult(player, "ban_notable", 1.1f)
                        * Mult(player, "rea_capstone", 1.2f) * Mult(player, "ban_capstone", 1.2f)
                        * Mult(player, "her_soul", 1.15f) * Mult(player, "her_notable", 1.1f)
                        * Mult(player, "her_capstone", 1.2f)
                        * Mult(player, "lbr_light", 1.15f) * Mult(player, "lbr_notable", 1.1f)
                        * Mult(player, "lbr_capstone", 1.2f);
                    break;
            }

            // Second pass with cross-element bonuses. Archmage and Glass Cannon cover the five
            // non-physical elements, and Warlord covers the three physical ones. Example: fire
            // with mage_pyro, mage_archmage and mage_glass held gives 1.15 * 1.1 * 1.15 ≈ 1.455.
            switch (element)
            {
                case "fire":
                case "frost":
                case "lightning":
                case "poison":
                case "spirit":
                    // mage_glass also raises stamina costs in StaminaCostMultiplier; its damage
                    // side is applied only here.
                    m *= Mult(player, "mage_archmage", 1.1f) * Mult(player, "mage_glass", 1.15f);
                    break;
                case "blunt":
                    m *= Mult(player, "bers_warlord", 1.1f);
                    break;
                case "slash":
                    m *= Mult(player, "bers_warlord", 1.1f);
                    break;
                case "pierce":
                    m *= Mult(player, "bers_warlord", 1.1f);
                    break;
            }

            return m;
        }

        /// <summary>Multiplies the matching elements of a hit by the player's talents and synergies.</summary>
        public static void ApplyDamageTalents(Player player, HitData hit)
        {
            // Scales the eight element fields of hit.m_damage in place and leaves any other fields
            // unchanged. Calling it twice on the same hit applies the multipliers twice.
            if (player == null || hit == null)
                return;

            // Each line calls DamageMult separately, which redoes every talent and synergy lookup
            // for that element.
            hit.m_damage.m_fire *= DamageMult(player, "fire");
            hit.m_damage.m_frost *= DamageMult(player, "frost");
            hit.m_damage.m_lightning *= DamageMult(player, "lightning");
            hit.m_damage.m_blunt *= DamageMult(player, "blunt");
            hit.m_damage.m_slash *= DamageMult(player, "slash");
            hit.m_damage.m_pierce *= DamageMult(player, "pierce");
            hit.m_damage.m_poison *= DamageMult(player, "poison");
            hit.m_damage.m_spirit *= DamageMult(player, "spirit");
        }


        /// <summary>
        /// Compact summary of all active damage/cooldown modifiers for the talent tree header,
        /// e.g. "fire +15%   lightning +30%   cooldowns -20%".
        /// </summary>
        public static string BuildBonusSummary(Player player)
        {
            var parts = new List<string>();
            // Adds a label only when the multiplier differs from 1 beyond Mathf.Approximately's
            // tolerance. The format +0;-0 rounds to a whole number and always shows a sign: 0.72
            // prints as "-28" and 1.2 as "+20".
            void AddPercent(string label, float mult)
            {
                if (!Mathf.Approximately(mult, 1.0f))
                    parts.Add($"{label} {(mult - 1.0f) * 100f:+0;-0}%");
            }

            AddPercent("fire", DamageMult(player, "fire"));
            AddPercent("frost", DamageMult(player, "frost"));
            AddPercent("lightning", DamageMult(player, "lightning"));
            AddPercent("blunt", DamageMult(player, "blunt"));
            AddPercent("slash", DamageMult(player, "slash"));
            AddPercent("pierce", DamageMult(player, "pierce"));
            AddPercent("poison", DamageMult(player, "poison"));
            AddPercent("spirit", DamageMult(player, "spirit"));
            // Cooldown and stamina factors use the same formatting, so reductions show as negative
            // and the Glass Cannon cost penalty can show as positive.
            AddPercent("cooldowns", CooldownMultiplier(player));
            AddPercent("stamina costs", StaminaCostMultiplier(player));

            // Joins the parts with a centered-dot separator. When nothing differs from 1, it
            // returns a fixed prompt instead of an empty string.
            return parts.Count > 0 ? string.Join("  ·  ", parts) : "No bonuses yet — learn talents!";
        }

        /// <summary>One-line summary of every active pool synergy, for the talent tree header.</summary>
        public static string BuildSynergySummary(Player player)
        {
            // Wraps each active synergy name in a rich-text color tag using its Color value; the
            // description stays uncolored.
            var parts = ActiveSynergies(player)
                .Select(s => $"<color={s.Color}>{s.Name}</color>: {s.Description}")
                .ToList();

            // Returns an empty string, not the prompt that BuildBonusSummary uses, when no synergy
            // is active.
            return parts.Count > 0 ? string.Join("   ·   ", parts) : string.Empty;
        }
    }
}
