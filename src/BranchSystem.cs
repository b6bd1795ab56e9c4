/*
 * Holds the second tier of each class's progression as static data: three permanent branches per
 * class, each with a small talent tray and two callings that carry larger trees. It also reads and
 * records a player's picks. Field initializers build Defs first, the Ranger entry through builder
 * methods. The static constructor then lengthens every calling tree and stamps localization keys,
 * so later readers see finished trees. Picks live as integer strings in the player's custom data;
 * GetBranch and GetSubSpec parse them, CurrentBranch and CurrentSub resolve them, and SetBranch,
 * SetSubSpec and ClearChoices write or erase them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Branch + calling layer:
    ///   First pick one of the class's 3 BRANCHES (permanent): unlocks a small
    ///   tray hanging off the path's hub, e.g. Fire / Frost / Lightning.
    ///   From level 10, within the branch, pick one of 2 CALLINGS (permanent):
    ///   its own tree, e.g. Fire -> Pyromancer (burst) or Flame Summoner (fire imps).
    /// The branch tray and the calling trees share one node-id namespace so the
    /// generic talent rank storage works unchanged.
    /// </summary>
    public static class BranchSystem
    {
        /// <summary>
        /// Custom-data key for the chosen branch, stored as a decimal index into the class's
        /// BranchDef array. GetBranch treats a value that fails to parse or falls outside that
        /// array as "no branch", so SetBranch will accept a new pick.
        /// </summary>
        public const string KeyBranch = "cdv_branch";
        /// <summary>
        /// Custom-data key for the chosen calling, stored as a decimal index into the branch's Subs
        /// array. GetSubSpec accepts only 0 or 1, which matches the two callings defined on every
        /// branch in Defs.
        /// </summary>
        public const string KeySubSpec = "cdv_subspec";
        /// <summary>
        /// Hex colour passed in the eighth TalentNode slot to highlight notable nodes. Ordinary
        /// nodes pass null there, and the capstones use CapstoneColor instead.
        /// </summary>
        private const string NotableColor = "#ffd27a";
        /// <summary>
        /// Hex colour passed in the same slot for each calling's capstone, the node whose id equals
        /// the calling's CapstoneId.
        /// </summary>
        private const string CapstoneColor = "#ffdd55";

        /// <summary>
        /// Per-class branch data. Array position carries meaning: the stored branch index, the
        /// stored calling index and the LocKeys from AssignLocalizationKeys all point at positions
        /// here, so reordering branches or callings changes what saved characters have chosen. Node
        /// ids must stay distinct within one class, because trays and calling trees share one id
        /// space that ValidIds and FindDef search together. Only the hand-written part is shown
        /// here; the static constructor appends generated nodes to every calling tree.
        /// </summary>
        public static readonly Dictionary<PlayerClass, BranchDef[]> Defs = new Dictionary<PlayerClass, BranchDef[]>
        {
            [PlayerClass.Mage] = new[]
            {
                new BranchDef
                {
                    // In each TalentNode the seventh argument names the node that gates it (null
                    // for none), the eighth is the highlight colour and the last is an icon name.
                    // The fifth and sixth place the node in the layout; the fifth is the row that
                    // ExpandForLevel70 rewrites for capstones. This tray has one root (row 0), two
                    // nodes on row 1 gated by that root, two ungated nodes on row 2, and a row-3
                    // notable gated by dst_burn, the right-hand row-1 node.
                    Name = "Fire", Color = "#ff8c4a",
                    Description = "The devouring flame: raw damage that burns everything.", BaseSpellHint = "Fireball",
                    Tree = new[]
                    {
                        new TalentNode("mage_pyro", "Kindling", "+4% fire damage per rank", 4, 0, 1, null, null, "SurtlingCore"),
                        new TalentNode("mg_kindling", "Searing Focus", "Fireball cooldown -1 s per rank", 2, 1, 0, "mage_pyro", null, "Resin"),
                        new TalentNode("dst_burn", "Twin Flame", "Fireball deals +10% more per rank", 2, 1, 2, "mage_pyro", null, "StaffFireball"),
                        new TalentNode("fb_emberward", "Ember Ward", "+4 armor per rank", 2, 2, 0, null, null, "ArmorLeatherChest"),
                        new TalentNode("fb_warmblood", "Warm Blood", "+4% stamina regeneration per rank", 2, 2, 2, null, null, "Honey"),
                        new TalentNode("fb_burningsoul", "Burning Soul", "+10% fire damage and -5% ability stamina cost", 1, 3, 1, "dst_burn", NotableColor, "TrophySurtling"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Calling trees use columns 0 and 1 over rows 0 to 7 and end with the
                            // capstone at row 8, column 0. ExpandForLevel70 later moves the
                            // capstone to row 11 and fills rows 8 to 10 with six generated nodes.
                            // CapstoneId must match an id in Tree exactly; otherwise the move is
                            // skipped but the six nodes are still added. Here "pyr_capstone" gives
                            // the prefix "pyr", so pyr_omenforce and the others are generated.
                            // Hand-written ids need not share that prefix, as dst_firepower and
                            // mage_blazing show.
                            Name = "Pyromancer", Role = "Burst Damage",
                            Description = "The flame unleashed: Ring of Fire, Flame Wave, Pillar of Flame and the Meteor Shower.",
                            CapstoneId = "pyr_capstone",
                            Tree = new[]
                            {
                                new TalentNode("dst_firepower", "Pyromania", "+3% fire damage per rank", 5, 0, 0, null, null, "SurtlingCore"),
                                new TalentNode("pyr_manawell", "Mana Well", "+7% eitr regeneration per rank", 5, 0, 1, null, null, "Eitr"),
                                new TalentNode("mage_blazing", "Blazing Ring", "Ring of Fire deals +8% more per rank", 4, 1, 0, "dst_firepower", null, "StaffFireball"),
                                new TalentNode("dst_ring", "Ring Mastery", "Ring of Fire cooldown -2 s per rank", 4, 1, 1, null, null, "SurtlingCore"),
                                new TalentNode("dst_combustion", "Twin Cinders", "Ring of Fire hurls +1 fireball per rank", 3, 2, 0, "mage_blazing", null, "StaffFireball"),
                                new TalentNode("pyr_cauterize", "Cauterize", "Casting Ring of Fire mends your wounds (per rank)", 4, 2, 1, null, null, "Raspberry"),
                                new TalentNode("syn_flamelord", "Flamelord", "+10% fire damage, Fireball cooldown -2 s", 1, 3, 0, null, NotableColor, "TrophySurtling"),
                                new TalentNode("pyr_efficient", "Efficient Casting", "-5% ability stamina cost per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("pyr_waverider", "Wave Rider", "Flame Wave deals +10% more per rank", 5, 4, 0, null, null, "Coal"),
                                new TalentNode("pyr_wavefocus", "Wave Focus", "Flame Wave cooldown -1 s per rank", 3, 4, 1, "pyr_waverider", null, "Flint"),
                                new TalentNode("pyr_pillarforce", "Towering Pillar", "Pillar of Flame deals +10% more per rank", 5, 5, 0, null, null, "GoblinTotem"),
                                new TalentNode("pyr_vitality", "Arcane Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("pyr_twinpillar", "Twin Pillars", "Pillar of Flame strikes a second enemy", 1, 6, 0, "pyr_pillarforce", NotableColor, "GoblinTotem"),
                                new TalentNode("pyr_pillarfocus", "Pillar Focus", "Pillar of Flame cooldown -2 s per rank", 3, 6, 1, null, null, "Flint"),
                                new TalentNode("mage_cataclysm", "Cataclysm", "Meteors deal +8% more per rank", 5, 7, 0, null, null, "GoblinTotem"),
                                new TalentNode("dst_annihilation", "Annihilation", "Meteor Shower cooldown -5 s per rank", 3, 7, 1, null, null, "GoblinTotem"),
                                new TalentNode("pyr_capstone", "Avatar of Fire", "Your capstone aura blazes and ALL fire deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophySurtling"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Flame Summoner", Role = "Minion Damage",
                            Description = "The forge awakened: Fire Imps, Burning Ground, a Magma Elemental and the Legion of Cinders.",
                            CapstoneId = "smn_capstone",
                            Tree = new[]
                            {
                                new TalentNode("smn_stokeforge", "Stoke the Forge", "Your summons deal +6% more damage per rank", 5, 0, 0, null, null, "Coal"),
                                new TalentNode("smn_manawell", "Mana Well", "+7% eitr regeneration per rank", 5, 0, 1, null, null, "Eitr"),
                                new TalentNode("smn_sturdyimps", "Sturdy Imps", "Your summons have +10% health per rank", 4, 1, 0, "smn_stokeforge", null, "TrophySurtling"),
                                new TalentNode("smn_emberbond", "Ember Bond", "+3% fire damage per rank", 4, 1, 1, null, null, "SurtlingCore"),
                                new TalentNode("smn_twinimp", "Twin Imp", "+1 max Fire Imp", 1, 2, 0, "smn_sturdyimps", NotableColor, "TrophySurtling"),
                                new TalentNode("smn_impfury", "Imp Fury", "Your summons deal +8% more damage per rank", 4, 2, 1, "smn_stokeforge", null, "SurtlingCore"),
                                new TalentNode("smn_groundcrew", "Ground Crew", "Burning Ground +1 m radius per rank", 3, 3, 0, null, null, "Tar"),
                                new TalentNode("smn_lastingash", "Lasting Ash", "Burning Ground lasts +2 s per rank", 4, 3, 1, null, null, "Coal"),
                                new TalentNode("smn_emberpact", "Ember Pact", "Burning Ground also mends your summons", 1, 4, 0, "smn_groundcrew", NotableColor, "Raspberry"),
                                new TalentNode("smn_searingground", "Searing Ground", "Burning Ground burns +8% hotter per rank", 5, 4, 1, "smn_groundcrew", null, "Ooze"),
                                new TalentNode("smn_magmaborn", "Magma Born", "Magma Elemental +10% damage and health per rank", 4, 5, 0, null, null, "Obsidian"),
                                new TalentNode("smn_elementalfocus", "Elemental Focus", "Magma Elemental cooldown -3 s per rank", 3, 5, 1, null, null, "Flint"),
                                new TalentNode("smn_moltencore", "Molten Core", "Magma Elemental deals +10% more per rank", 4, 6, 0, "smn_magmaborn", null, "SurtlingCore"),
                                new TalentNode("smn_vitality", "Arcane Vitality", "+5% health regeneration per rank", 5, 6, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("smn_legiondrill", "Legion Drill", "Legion of Cinders lasts +10 s per rank", 4, 7, 0, null, null, "TrophySurtling"),
                                new TalentNode("smn_greaterlegion", "Greater Legion", "Legion of Cinders calls +1 imp per rank", 3, 7, 1, "smn_legiondrill", null, "TrophySurtling"),
                                new TalentNode("smn_capstone", "Lord of Cinders", "Your capstone aura smolders, your summons deal +20% more and +1 max Fire Imp", 1, 8, 0, null, CapstoneColor, "TrophySurtling"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Frost", Color = "#7ec8ff",
                    Description = "The biting cold: control, shards and wards.", BaseSpellHint = "Ice Shards",
                    Tree = new[]
                    {
                        new TalentNode("mage_cryo", "Biting Cold", "+4% frost damage per rank", 4, 0, 1, null, null, "FreezeGland"),
                        new TalentNode("dst_shards", "Razor Shards", "Ice Shards deal +10% more per rank", 2, 1, 0, "mage_cryo", null, "StaffIceShards"),
                        new TalentNode("fr_shardfocus", "Shard Focus", "Ice Shards cooldown -1 s per rank", 2, 1, 2, "mage_cryo", null, "Flint"),
                        new TalentNode("mage_splitter", "Splinter", "Ice Shards fires 2 extra shards", 1, 2, 0, "dst_shards", null, "Obsidian"),
                        new TalentNode("fr_rimeguard", "Rimeguard", "+4 armor per rank", 2, 2, 2, null, null, "TrollHide"),
                        new TalentNode("fr_frozenheart", "Frozen Heart", "+10% frost damage and +10% stamina regeneration", 1, 3, 1, "dst_shards", NotableColor, "TrophyFenring"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Gates may skip rows. cry_zero at row 6 is gated by cry_blizzforce at
                            // row 4, while cry_spikeforce at row 2 hangs off mg_frostbite directly
                            // above it. The capstone id "cry_capstone" gives the prefix "cry" for
                            // this calling's generated nodes, for example cry_mythicforce at row
                            // 9, gated by cry_omenforce at row 8.
                            Name = "Cryomancer", Role = "Burst Damage",
                            Description = "Winter unleashed: Frost Nova, Glacial Spike, the channeled Blizzard and Absolute Zero.",
                            CapstoneId = "cry_capstone",
                            Tree = new[]
                            {
                                new TalentNode("dst_deepfreeze", "Deep Frost", "+3% frost damage per rank", 5, 0, 0, null, null, "FreezeGland"),
                                new TalentNode("cry_manawell", "Mana Well", "+7% eitr regeneration per rank", 5, 0, 1, null, null, "Eitr"),
                                new TalentNode("mg_frostbite", "Frostbite", "Frost Nova deals +10% more per rank", 4, 1, 0, "dst_deepfreeze", null, "FreezeGland"),
                                new TalentNode("mage_widenova", "Wider Nova", "Frost Nova radius +6% per rank", 4, 1, 1, null, null, "Crystal"),
                                new TalentNode("cry_spikeforce", "Heavy Spike", "Glacial Spike deals +10% more per rank", 4, 2, 0, "mg_frostbite", null, "StaffIceShards"),
                                new TalentNode("cry_spikefocus", "Spike Focus", "Glacial Spike cooldown -1 s per rank", 3, 2, 1, null, null, "Flint"),
                                new TalentNode("syn_frostborn", "Frostborn", "+10% frost damage, Frost Nova cooldown -3 s", 1, 3, 0, null, NotableColor, "TrophyFenring"),
                                new TalentNode("cry_efficient", "Efficient Casting", "-5% ability stamina cost per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("cry_blizzforce", "Raging Blizzard", "Blizzard deals +10% more per rank", 5, 4, 0, null, null, "FreezeGland"),
                                new TalentNode("cry_blizzwide", "Wide Blizzard", "Blizzard covers +1 m per rank", 3, 4, 1, null, null, "Crystal"),
                                new TalentNode("cry_shatter", "Shatter", "+3% frost damage per rank", 5, 5, 0, null, null, "Obsidian"),
                                new TalentNode("cry_vitality", "Arcane Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("cry_zero", "Deep Winter", "Absolute Zero hits +25% harder and hurls enemies twice as far", 1, 6, 0, "cry_blizzforce", NotableColor, "TrophyFenring"),
                                new TalentNode("cry_blizzfocus", "Blizzard Focus", "Blizzard cooldown -2 s per rank", 3, 6, 1, null, null, "Flint"),
                                new TalentNode("cry_zeroforce", "Zero Point", "Absolute Zero deals +8% more per rank", 5, 7, 0, null, null, "TrophyDragonQueen"),
                                new TalentNode("cry_zerofocus", "Winter's Call", "Absolute Zero cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("cry_capstone", "Avatar of Winter", "Your capstone aura glitters and ALL frost deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyDragonQueen"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Frostwarden", Role = "Defense / Support",
                            Description = "The unbreakable ward: Rune Shield, Frost Armor, Winter's Grasp and the Fimbulwinter.",
                            CapstoneId = "fw_capstone",
                            Tree = new[]
                            {
                                new TalentNode("fw_coldblood", "Cold Blood", "+3% frost damage per rank", 5, 0, 0, null, null, "FreezeGland"),
                                new TalentNode("fw_manawell", "Mana Well", "+7% eitr regeneration per rank", 5, 0, 1, null, null, "Eitr"),
                                new TalentNode("mage_runicward", "Runic Ward", "Rune Shield dome +3 m", 1, 1, 0, "fw_coldblood", null, "StaffShield"),
                                new TalentNode("fw_armorforce", "Hardened Rime", "Frost Armor grants +6 armor per rank", 5, 1, 1, null, null, "ArmorWolfChest"),
                                new TalentNode("mage_enduring", "Enduring Runes", "Rune Shield lasts 50% longer", 1, 2, 0, "mage_runicward", null, "StaffShield"),
                                new TalentNode("fw_armorlong", "Lasting Rime", "Frost Armor lasts +5 s per rank", 4, 2, 1, "fw_armorforce", null, "FreezeGland"),
                                new TalentNode("fw_wardkeeper", "Wardkeeper", "+10% frost damage and Rune Shield cooldown -10 s", 1, 3, 0, null, NotableColor, "StaffShield"),
                                new TalentNode("fw_efficient", "Efficient Casting", "-5% ability stamina cost per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("mage_secondwind", "Second Wind", "Casting Rune Shield heals you", 1, 4, 0, "mage_enduring", null, "MeadHealthMedium"),
                                new TalentNode("fw_graspwide", "Creeping Winter", "Winter's Grasp covers +1 m per rank", 4, 4, 1, null, null, "Crystal"),
                                new TalentNode("fw_graspforce", "Biting Grasp", "Winter's Grasp bites +10% harder per rank", 5, 5, 0, null, null, "FreezeGland"),
                                new TalentNode("fw_vitality", "Arcane Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("fw_chillguard", "Chilling Rebuke", "Frost Armor bites whoever strikes you", 1, 6, 0, "fw_armorforce", NotableColor, "ArmorWolfChest"),
                                new TalentNode("fw_graspfocus", "Grasp Focus", "Winter's Grasp cooldown -2 s per rank", 4, 6, 1, null, null, "Flint"),
                                new TalentNode("fw_fimbulforce", "World's End", "Fimbulwinter deals +10% more per rank", 5, 7, 0, null, null, "TrophySGolem"),
                                new TalentNode("fw_fimbulfocus", "Endless Winter", "Fimbulwinter cooldown -5 s per rank", 4, 7, 1, null, null, "Flint"),
                                new TalentNode("fw_capstone", "Heart of the Glacier", "Your capstone aura freezes, Rune Shield +3 m more and Frost Armor 50% stronger", 1, 8, 0, null, CapstoneColor, "TrophySGolem"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Lightning", Color = "#ffe066",
                    Description = "The wrath of the sky: bolts and rolling storms.", BaseSpellHint = "Lightning Bolt",
                    Tree = new[]
                    {
                        new TalentNode("mage_fulm", "Static Charge", "+4% lightning damage per rank", 4, 0, 1, null, null, "Thunderstone"),
                        new TalentNode("dst_boltmastery", "Conduit", "Lightning Bolt deals +10% more per rank", 2, 1, 0, "mage_fulm", null, "StaffLightning"),
                        new TalentNode("dst_arc", "Bolt Focus", "Lightning Bolt cooldown -1 s per rank", 2, 1, 2, "mage_fulm", null, "Flint"),
                        new TalentNode("mage_velocity", "Galvanized", "+15% projectile speed per rank", 2, 2, 0, null, null, "Feathers"),
                        new TalentNode("mage_stormlance", "Stormlance", "Lightning Bolt deals +10% more per rank", 3, 2, 2, "dst_boltmastery", null, "StaffLightning"),
                        new TalentNode("lt_stormsoul", "Storm Soul", "+10% lightning damage and +10% stamina regeneration", 1, 3, 1, "dst_arc", NotableColor, "TrophyEikthyr"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // "st_capstone" gives the prefix "st", the same prefix the
                            // hand-written Stormcaller ids use. None of those hand-written ids
                            // uses the omenforce, omenreach, mythicforce, mythicfocus, asc_vigor
                            // or asc_efficiency suffixes, so the generated st_ ids do not collide
                            // with them. The sibling calling's "tm_capstone" gives "tm" in the
                            // same way.
                            Name = "Stormcaller", Role = "Area Damage",
                            Description = "The rolling thunder: Chain Lightning, Static Field, Lightning Storm and the Wrath of Thor.",
                            CapstoneId = "st_capstone",
                            Tree = new[]
                            {
                                new TalentNode("st_charged", "Charged", "+3% lightning damage per rank", 5, 0, 0, null, null, "Thunderstone"),
                                new TalentNode("st_manawell", "Mana Well", "+7% eitr regeneration per rank", 5, 0, 1, null, null, "Eitr"),
                                new TalentNode("st_chainforce", "Forked Bolts", "Chain Lightning deals +10% more per rank", 4, 1, 0, "st_charged", null, "StaffLightning"),
                                new TalentNode("st_chainjump", "Long Arc", "Chain Lightning bounces +1 time per rank", 3, 1, 1, null, null, "Chain"),
                                new TalentNode("st_chainfocus", "Chain Focus", "Chain Lightning cooldown -1 s per rank", 3, 2, 0, "st_chainforce", null, "Flint"),
                                new TalentNode("st_efficient", "Efficient Casting", "-5% ability stamina cost per rank", 4, 2, 1, null, null, "Honey"),
                                new TalentNode("st_stormlord", "Stormlord", "+10% lightning damage and Lightning Storm cooldown -5 s", 1, 3, 0, null, NotableColor, "TrophyEikthyr"),
                                new TalentNode("st_fieldwide", "Wide Field", "Static Field covers +1 m per rank", 4, 3, 1, null, null, "Chain"),
                                new TalentNode("st_fieldforce", "Live Wire", "Static Field shocks +10% harder per rank", 5, 4, 0, null, null, "Thunderstone"),
                                new TalentNode("st_fieldlong", "Standing Storm", "Static Field lasts +2 s per rank", 3, 4, 1, null, null, "Chain"),
                                new TalentNode("dst_overcharge", "Overcharge", "Storm bolts deal +10% more per rank", 4, 5, 0, null, null, "Thunderstone"),
                                new TalentNode("st_vitality", "Arcane Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("mage_tempest", "Tempest", "Lightning Storm strikes 4 extra bolts", 1, 6, 0, "dst_overcharge", NotableColor, "Thunderstone"),
                                new TalentNode("st_stormfocus", "Storm Focus", "Lightning Storm cooldown -2 s per rank", 3, 6, 1, null, null, "Flint"),
                                new TalentNode("st_wrathforce", "Thunder God", "Wrath of Thor deals +8% more per rank", 5, 7, 0, null, null, "SledgeStagbreaker"),
                                new TalentNode("st_wrathfocus", "Sky's Favor", "Wrath of Thor cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("st_capstone", "Avatar of the Storm", "Your capstone aura crackles and ALL lightning deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyEikthyr"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Tempest", Role = "Skirmisher",
                            Description = "The storm on the move: Blink, Storm Shroud, Ball Lightning and the Eye of the Storm.",
                            CapstoneId = "tm_capstone",
                            Tree = new[]
                            {
                                new TalentNode("tm_charged", "Static Veins", "+3% lightning damage per rank", 5, 0, 0, null, null, "Thunderstone"),
                                new TalentNode("tm_manawell", "Mana Well", "+7% eitr regeneration per rank", 5, 0, 1, null, null, "Eitr"),
                                new TalentNode("tm_blinkrange", "Long Step", "Blink travels +2 m per rank", 3, 1, 0, "tm_charged", null, "Feathers"),
                                new TalentNode("tm_blinkfocus", "Swift Step", "Blink cooldown -1 s per rank", 3, 1, 1, null, null, "Flint"),
                                new TalentNode("tm_shroudforce", "Sharp Shroud", "Storm Shroud zaps +10% harder per rank", 4, 2, 0, null, null, "Wisp"),
                                new TalentNode("tm_shroudlong", "Clinging Static", "Storm Shroud lasts +5 s per rank", 4, 2, 1, null, null, "Chain"),
                                new TalentNode("tm_slipstream", "Slipstream", "Blinking surges you with power (+attack for 5 s)", 1, 3, 0, "tm_blinkrange", NotableColor, "Feathers"),
                                new TalentNode("tm_efficient", "Efficient Casting", "-5% ability stamina cost per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("tm_ballforce", "Thunderball", "Ball Lightning deals +10% more per rank", 4, 4, 0, null, null, "Wisp"),
                                new TalentNode("tm_balllife", "Rolling Sphere", "Ball Lightning lasts +1 s per rank", 3, 4, 1, null, null, "GreydwarfEye"),
                                new TalentNode("tm_ballfocus", "Ball Focus", "Ball Lightning cooldown -2 s per rank", 3, 5, 0, "tm_ballforce", null, "Flint"),
                                new TalentNode("tm_vitality", "Arcane Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("tm_stormdancer", "Storm Dancer", "While Storm Shroud crackles you run lighter (-30% stamina drain)", 1, 6, 0, "tm_shroudforce", NotableColor, "Feathers"),
                                new TalentNode("tm_eyewide", "Growing Eye", "Eye of the Storm covers +1 m per rank", 3, 6, 1, null, null, "Crystal"),
                                new TalentNode("tm_eyeforce", "Perfect Storm", "Eye of the Storm deals +8% more per rank", 5, 7, 0, null, null, "TrophyEikthyr"),
                                new TalentNode("tm_eyefocus", "Calm Eye", "Eye of the Storm cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("tm_capstone", "Avatar of the Tempest", "Your capstone aura dances and ALL lightning deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyEikthyr"),
                            },
                        },
                    },
                },
            },
            [PlayerClass.Berserker] = new[]
            {
                new BranchDef
                {
                    // Berserker's first branch, stored as index 0 and keyed "branch.Berserker.0".
                    // As in the Mage trays, the row-3 notable cr_notable is gated by a row-1 node
                    // (cr_force), which is itself gated by the root cr_crush.
                    Name = "Crushing", Color = "#e0803a",
                    Description = "The weight of the mountain: blunt blows that stagger and hurl.", BaseSpellHint = "Crushing Blow",
                    Tree = new[]
                    {
                        new TalentNode("cr_crush", "Crushing Power", "+4% blunt damage per rank", 4, 0, 1, null, null, "MaceBronze"),
                        new TalentNode("cr_stagger", "Stagger", "Crushing Blow staggers +25% harder per rank", 2, 1, 0, "cr_crush", null, "SledgeStagbreaker"),
                        new TalentNode("cr_force", "Brute Force", "Crushing Blow deals +10% more per rank", 2, 1, 2, "cr_crush", null, "MaceIron"),
                        new TalentNode("cr_hardy", "Hardened", "+4 armor per rank", 2, 2, 0, null, null, "ArmorBronzeChest"),
                        new TalentNode("cr_endure", "Endurance", "+4% stamina regeneration per rank", 2, 2, 2, null, null, "Honey"),
                        new TalentNode("cr_notable", "Unstoppable", "+10% blunt damage and Crushing Blow cooldown -1 s", 1, 3, 1, "cr_force", NotableColor, "TrophySGolem"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // jug_ironhide at row 1 gates three later nodes: jug_ironlong,
                            // jug_relentless and jug_unbreakable at row 7. One early node can open
                            // several branches of a tree. Nodes with null in the gate slot, such
                            // as jug_ironwill, name no prerequisite. The prefix "jug" names this
                            // calling's generated level-70 nodes.
                            Name = "Juggernaut", Role = "Bruiser",
                            Description = "The unstoppable wall: Crushing Blow, Iron Skin, War Cry, Berserker Fury and Titanic Slam.",
                            CapstoneId = "jug_capstone",
                            Tree = new[]
                            {
                                new TalentNode("jug_might", "Might", "+3% blunt damage per rank", 5, 0, 0, null, null, "MaceIron"),
                                new TalentNode("jug_toughness", "Toughness", "+4 armor per rank", 5, 0, 1, null, null, "ArmorBronzeChest"),
                                new TalentNode("jug_ironhide", "Iron Hide", "Iron Skin grants +8 armor per rank", 4, 1, 0, "jug_might", null, "ArmorIronChest"),
                                new TalentNode("jug_warforce", "War Cry Force", "War Cry deals +10% more per rank", 4, 1, 1, null, null, "TrophyBoar"),
                                new TalentNode("jug_ironlong", "Lasting Iron", "Iron Skin lasts +5 s per rank", 3, 2, 0, "jug_ironhide", null, "ArmorIronLegs"),
                                new TalentNode("jug_warpush", "Deafening Cry", "War Cry radius +1 m per rank", 3, 2, 1, "jug_warforce", null, "TankardOdin"),
                                new TalentNode("jug_relentless", "Relentless", "+10% blunt damage and Iron Skin cooldown -10 s", 1, 3, 0, "jug_ironhide", NotableColor, "TrophyLox"),
                                new TalentNode("jug_endurance", "Endurance", "+4% stamina regeneration per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("jug_furyforce", "Savage Fury", "Berserker Fury grants +5% more damage per rank", 3, 4, 0, null, null, "Bloodbag"),
                                new TalentNode("jug_furylong", "Enduring Rage", "Berserker Fury lasts +3 s per rank", 4, 4, 1, null, null, "TrophyDeathsquito"),
                                new TalentNode("jug_ironwill", "Iron Will", "Casting Iron Skin heals you", 1, 5, 0, null, null, "MeadHealthMedium"),
                                new TalentNode("jug_vitality", "Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("jug_slamforce", "Crushing Slam", "Titanic Slam deals +8% more per rank", 5, 6, 0, null, null, "SledgeIron"),
                                new TalentNode("jug_slamwide", "Wide Slam", "Titanic Slam radius +1 m per rank", 3, 6, 1, null, null, "Stone"),
                                new TalentNode("jug_unbreakable", "Unbreakable", "Iron Skin is 50% stronger", 1, 7, 0, "jug_ironhide", NotableColor, "ArmorIronChest"),
                                new TalentNode("jug_slamfocus", "Slam Focus", "Titanic Slam cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("jug_capstone", "Avatar of the Mountain", "Your capstone aura quakes and ALL blunt deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophySGolem"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Earthshaker", Role = "Area Damage",
                            Description = "The wrath of the ground: Crushing Blow, Seismic Blow, Fault Line, War Cry and the Cataclysm.",
                            CapstoneId = "ea_capstone",
                            Tree = new[]
                            {
                                new TalentNode("ea_quake", "Quakeblood", "+3% blunt damage per rank", 5, 0, 0, null, null, "SledgeStagbreaker"),
                                new TalentNode("ea_toughness", "Toughness", "+4 armor per rank", 5, 0, 1, null, null, "ArmorBronzeChest"),
                                new TalentNode("ea_seisforce", "Seismic Force", "Seismic Blow deals +10% more per rank", 4, 1, 0, "ea_quake", null, "SledgeIron"),
                                new TalentNode("ea_seiswide", "Wide Tremor", "Seismic Blow radius +1 m per rank", 3, 1, 1, null, null, "Stone"),
                                new TalentNode("ea_faultforce", "Deep Fault", "Fault Line deals +10% more per rank", 5, 2, 0, "ea_seisforce", null, "SledgeStagbreaker"),
                                new TalentNode("ea_faultlong", "Long Fault", "Fault Line reaches +2 m per rank", 3, 2, 1, null, null, "Stone"),
                                new TalentNode("ea_groundbreaker", "Groundbreaker", "+10% blunt damage and Seismic Blow cooldown -3 s", 1, 3, 0, "ea_seisforce", NotableColor, "SledgeStagbreaker"),
                                new TalentNode("ea_endurance", "Endurance", "+4% stamina regeneration per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("ea_warforce", "Booming Cry", "War Cry deals +10% more per rank", 4, 4, 0, null, null, "TrophyBoar"),
                                new TalentNode("ea_stagger", "Staggering Blows", "Seismic Blow and Fault Line stagger +50% harder per rank", 2, 4, 1, null, null, "TrophyFenring"),
                                new TalentNode("ea_seisfocus", "Seismic Focus", "Seismic Blow cooldown -2 s per rank", 3, 5, 0, null, null, "Flint"),
                                new TalentNode("ea_vitality", "Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("ea_cataforce", "Cataclysmic", "Cataclysm deals +8% more per rank", 5, 6, 0, null, null, "SledgeDemolisher"),
                                new TalentNode("ea_catawide", "Wide Cataclysm", "Cataclysm radius +1 m per rank", 3, 6, 1, null, null, "Stone"),
                                new TalentNode("ea_aftershock", "Aftershock", "Cataclysm's second wave hits 50% harder", 1, 7, 0, "ea_cataforce", NotableColor, "SledgeIron"),
                                new TalentNode("ea_catafocus", "Cataclysm Focus", "Cataclysm cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("ea_capstone", "Avatar of the Earth", "Your capstone aura shatters the ground and ALL blunt deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophySGolem"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Rending", Color = "#c0424a",
                    Description = "The hungry blade: cuts that bleed and cleave through crowds.", BaseSpellHint = "Cleave",
                    Tree = new[]
                    {
                        new TalentNode("re_edge", "Cutting Edge", "+4% slash damage per rank", 4, 0, 1, null, null, "AxeIron"),
                        new TalentNode("re_bleed", "Bleeding Edge", "Cleave bleeds enemies for +1 s per rank", 2, 1, 0, "re_edge", null, "Bloodbag"),
                        new TalentNode("re_force", "Sharpness", "Cleave deals +10% more per rank", 2, 1, 2, "re_edge", null, "AxeBlackMetal"),
                        new TalentNode("re_hardy", "Hardened", "+4 armor per rank", 2, 2, 0, null, null, "ArmorBronzeChest"),
                        new TalentNode("re_endure", "Endurance", "+4% stamina regeneration per rank", 2, 2, 2, null, null, "Honey"),
                        new TalentNode("re_notable", "Bloodletter", "+10% slash damage and Cleave cooldown -1 s", 1, 3, 1, "re_force", NotableColor, "Bloodbag"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Reaver is calling 0 of Rending, Berserker branch 1. A Reaver player
                            // therefore stores "1" under KeyBranch and "0" under KeySubSpec, and
                            // the LocKey is "calling.Berserker.1.0". Like every hand-written
                            // capstone in Defs, rv_capstone has null in the gate slot; the
                            // Ranger-built callings instead gate their capstones behind their
                            // _execution node.
                            Name = "Reaver", Role = "Area Damage",
                            Description = "The whirl of blades: Cleave, Whirlwind, Rupture, Iron Skin and the Bloodbath.",
                            CapstoneId = "rv_capstone",
                            Tree = new[]
                            {
                                new TalentNode("rv_edge", "Reaver's Edge", "+3% slash damage per rank", 5, 0, 0, null, null, "AxeBlackMetal"),
                                new TalentNode("rv_toughness", "Toughness", "+4 armor per rank", 5, 0, 1, null, null, "ArmorBronzeChest"),
                                new TalentNode("rv_whirlforce", "Whirling Death", "Whirlwind deals +10% more per rank", 4, 1, 0, "rv_edge", null, "AtgeirBlackmetal"),
                                new TalentNode("rv_whirlwide", "Wide Whirl", "Whirlwind radius +0.5 m per rank", 3, 1, 1, null, null, "SwordIron"),
                                new TalentNode("rv_whirllong", "Endless Spin", "Whirlwind spins +1 tick per rank", 3, 2, 0, "rv_whirlforce", null, "Chain"),
                                new TalentNode("rv_ruptforce", "Deep Rupture", "Rend deals +10% more per rank", 5, 2, 1, null, null, "Bloodbag"),
                                new TalentNode("rv_bloodwhirl", "Bloodwhirl", "+10% slash damage and Whirlwind heals you per enemy hit", 1, 3, 0, "rv_whirlforce", NotableColor, "Bloodbag"),
                                new TalentNode("rv_endurance", "Endurance", "+4% stamina regeneration per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("rv_ruptbleed", "Hemorrhage", "Rend bleeds +2 s per rank", 3, 4, 0, null, null, "Bloodbag"),
                                new TalentNode("rv_ruptfocus", "Rupture Focus", "Rend cooldown -1 s per rank", 3, 4, 1, null, null, "Flint"),
                                new TalentNode("rv_ironhide", "Iron Hide", "Iron Skin grants +8 armor per rank", 4, 5, 0, null, null, "ArmorIronChest"),
                                new TalentNode("rv_vitality", "Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("rv_bathforce", "Crimson Bath", "Bloodbath deals +8% more per rank", 5, 6, 0, null, null, "AxeBlackMetal"),
                                new TalentNode("rv_bathheal", "Bloodletting", "Bloodbath heals +50% more per rank", 3, 6, 1, null, null, "MeadHealthMedium"),
                                new TalentNode("rv_bathlong", "Endless Bath", "Bloodbath spins 2 extra ticks", 1, 7, 0, "rv_bathforce", NotableColor, "AtgeirBlackmetal"),
                                new TalentNode("rv_bathfocus", "Bath Focus", "Bloodbath cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("rv_capstone", "Avatar of Blood", "Your capstone aura bleeds and ALL slash deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyDeathsquito"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Ravager", Role = "Single-Target Damage",
                            Description = "The executioner: Cleave, Charge, Execute, Berserker Fury and the Rampage.",
                            CapstoneId = "ra_capstone",
                            Tree = new[]
                            {
                                new TalentNode("ra_savage", "Savagery", "+3% slash damage per rank", 5, 0, 0, null, null, "AxeIron"),
                                new TalentNode("ra_toughness", "Toughness", "+4 armor per rank", 5, 0, 1, null, null, "ArmorBronzeChest"),
                                new TalentNode("ra_chargeforce", "Brutal Charge", "Charge deals +10% more per rank", 4, 1, 0, "ra_savage", null, "AxeIron"),
                                new TalentNode("ra_chargelong", "Long Charge", "Charge travels 50% farther", 1, 1, 1, null, null, "Feathers"),
                                new TalentNode("ra_execforce", "Executioner", "Execute deals +10% more per rank", 5, 2, 0, "ra_chargeforce", null, "AxeBlackMetal"),
                                new TalentNode("ra_execthresh", "Bloodthirst", "Execute's bonus vs wounded foes improves per rank", 3, 2, 1, null, null, "Bloodbag"),
                                new TalentNode("ra_bloodrage", "Bloodrage", "+10% slash damage and Berserker Fury cooldown -10 s", 1, 3, 0, "ra_execforce", NotableColor, "Bloodbag"),
                                new TalentNode("ra_endurance", "Endurance", "+4% stamina regeneration per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("ra_furyforce", "Raging Fury", "Berserker Fury grants +5% more damage per rank", 3, 4, 0, null, null, "TrophyDeathsquito"),
                                new TalentNode("ra_furylong", "Lasting Fury", "Berserker Fury lasts +3 s per rank", 4, 4, 1, null, null, "TrophyWolf"),
                                new TalentNode("ra_chargefocus", "Swift Charge", "Charge cooldown -2 s per rank", 3, 5, 0, null, null, "Flint"),
                                new TalentNode("ra_vitality", "Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("ra_rampforce", "Relentless Rampage", "Rampage deals +8% more per rank", 5, 6, 0, null, null, "SwordIron"),
                                new TalentNode("ra_ramphits", "Frenzied Rampage", "Rampage lands +1 strike per rank", 3, 6, 1, null, null, "Chain"),
                                new TalentNode("ra_finisher", "Finisher", "Execute refunds its cooldown when it kills", 1, 7, 0, "ra_execforce", NotableColor, "AxeBlackMetal"),
                                new TalentNode("ra_rampfocus", "Rampage Focus", "Rampage cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("ra_capstone", "Avatar of Slaughter", "Your capstone aura rages and ALL slash deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyDeathsquito"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Hunting", Color = "#c8a24a",
                    Description = "The relentless hunter: pierce, reach and the throwing spear.", BaseSpellHint = "Spear Throw",
                    Tree = new[]
                    {
                        new TalentNode("hu_point", "Piercing Point", "+4% pierce damage per rank", 4, 0, 1, null, null, "SpearBronze"),
                        new TalentNode("hu_throw", "Strong Arm", "Spear Throw deals +10% more per rank", 2, 1, 0, "hu_point", null, "SpearChitin"),
                        new TalentNode("hu_swift", "Fleet", "-10% run stamina drain per rank", 2, 1, 2, "hu_point", null, "Feathers"),
                        new TalentNode("hu_hardy", "Hardened", "+4 armor per rank", 2, 2, 0, null, null, "ArmorBronzeChest"),
                        new TalentNode("hu_endure", "Endurance", "+4% stamina regeneration per rank", 2, 2, 2, null, null, "Honey"),
                        new TalentNode("hu_notable", "Hunter's Mark", "+10% pierce damage and Spear Throw cooldown -1 s", 1, 3, 1, "hu_throw", NotableColor, "TrophyDeer"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // la_impalepull carries NotableColor but has no gate and sits at row
                            // 4, column 1. The highlight colour, the gate and the row are
                            // independent fields, and nothing in this class enforces where a
                            // notable may sit.
                            Name = "Lancer", Role = "Ranged Burst",
                            Description = "The spear master: Spear Throw, Charge, Spear Volley, Impale and the Spear Storm.",
                            CapstoneId = "la_capstone",
                            Tree = new[]
                            {
                                new TalentNode("la_pierce", "Spearmaster", "+3% pierce damage per rank", 5, 0, 0, null, null, "SpearBronze"),
                                new TalentNode("la_toughness", "Toughness", "+4 armor per rank", 5, 0, 1, null, null, "ArmorBronzeChest"),
                                new TalentNode("la_throwforce", "Strong Throw", "Spear Throw deals +10% more per rank", 4, 1, 0, "la_pierce", null, "SpearChitin"),
                                new TalentNode("la_chargeforce", "Lance Charge", "Charge deals +10% more per rank", 4, 1, 1, null, null, "AxeIron"),
                                new TalentNode("la_volleyforce", "Volley Force", "Spear Volley deals +10% more per rank", 5, 2, 0, "la_throwforce", null, "SpearChitin"),
                                new TalentNode("la_volleycount", "Extra Spears", "Spear Volley throws +1 spear per rank", 2, 2, 1, null, null, "SpearBronze"),
                                new TalentNode("la_spearmaster", "Impaler", "+10% pierce damage and Spear Throw cooldown -1 s", 1, 3, 0, "la_throwforce", NotableColor, "SpearChitin"),
                                new TalentNode("la_endurance", "Endurance", "+4% stamina regeneration per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("la_impaleforce", "Deep Impale", "Impale deals +10% more per rank", 5, 4, 0, null, null, "SpearChitin"),
                                new TalentNode("la_impalepull", "Harpoon", "Impale drags struck enemies to you", 1, 4, 1, null, NotableColor, "Chain"),
                                new TalentNode("la_chargefocus", "Swift Charge", "Charge cooldown -2 s per rank", 3, 5, 0, null, null, "Flint"),
                                new TalentNode("la_vitality", "Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("la_stormforce", "Spear Rain", "Spear Storm deals +8% more per rank", 5, 6, 0, null, null, "SpearChitin"),
                                new TalentNode("la_stormwide", "Wide Rain", "Spear Storm covers +1 m per rank", 3, 6, 1, null, null, "SpearBronze"),
                                new TalentNode("la_stormcount", "Endless Volley", "Spear Storm drops 4 extra spears", 1, 7, 0, "la_stormforce", NotableColor, "SpearChitin"),
                                new TalentNode("la_stormfocus", "Storm Focus", "Spear Storm cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("la_capstone", "Avatar of the Spear", "Your capstone aura pierces and ALL pierce deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyDeer"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Warhound", Role = "Skirmisher",
                            Description = "The tireless hunter: Spear Throw, Pounce, Rapid Throw, Berserker Fury and the Wild Hunt.",
                            CapstoneId = "wh_capstone",
                            Tree = new[]
                            {
                                new TalentNode("wh_pierce", "Bloodhound", "+3% pierce damage per rank", 5, 0, 0, null, null, "SpearChitin"),
                                new TalentNode("wh_toughness", "Toughness", "+4 armor per rank", 5, 0, 1, null, null, "ArmorBronzeChest"),
                                new TalentNode("wh_pounceforce", "Savage Pounce", "Pounce deals +10% more per rank", 4, 1, 0, "wh_pierce", null, "SpearChitin"),
                                new TalentNode("wh_pouncerange", "Long Pounce", "Pounce reaches +2 m per rank", 3, 1, 1, null, null, "Feathers"),
                                new TalentNode("wh_rapidforce", "Rapid Force", "Rapid Throw deals +10% more per rank", 5, 2, 0, "wh_pounceforce", null, "SpearBronze"),
                                new TalentNode("wh_rapidcount", "Extra Throws", "Rapid Throw hurls +1 spear per rank", 2, 2, 1, null, null, "SpearChitin"),
                                new TalentNode("wh_bloodhunt", "Predator", "+10% pierce damage and Pounce cooldown -1 s", 1, 3, 0, "wh_pounceforce", NotableColor, "TrophyWolf"),
                                new TalentNode("wh_endurance", "Endurance", "+4% stamina regeneration per rank", 4, 3, 1, null, null, "Honey"),
                                new TalentNode("wh_furyforce", "Feral Fury", "Berserker Fury grants +5% more damage per rank", 3, 4, 0, null, null, "TrophyDeathsquito"),
                                new TalentNode("wh_furylong", "Lasting Fury", "Berserker Fury lasts +3 s per rank", 4, 4, 1, null, null, "TrophyWolf"),
                                new TalentNode("wh_pouncefocus", "Swift Pounce", "Pounce cooldown -1 s per rank", 3, 5, 0, null, null, "Flint"),
                                new TalentNode("wh_vitality", "Vitality", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("wh_huntforce", "Feral Rush", "Wild Hunt grants +5% more attack per rank", 3, 6, 0, null, null, "TrophyWolf"),
                                new TalentNode("wh_huntlong", "Endless Hunt", "Wild Hunt lasts +3 s per rank", 4, 6, 1, null, null, "Feathers"),
                                new TalentNode("wh_swift", "Fleet Hunter", "-10% run stamina drain per rank", 2, 7, 0, null, null, "Feathers"),
                                new TalentNode("wh_huntfocus", "Hunt Focus", "Wild Hunt cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("wh_capstone", "Avatar of the Hunt", "Your capstone aura howls and ALL pierce deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyWolf"),
                            },
                        },
                    },
                },
            },
            [PlayerClass.Necromancer] = new[]
            {
                new BranchDef
                {
                    // Necromancer's first branch, index 0, keyed "branch.Necromancer.0". Its tray
                    // repeats the six-slot shape. pl_notable is gated by pl_bombforce, the
                    // left-hand row-1 node, which in turn needs the root pl_venom.
                    Name = "Plague", Color = "#8ec86a",
                    Description = "The rotting death: poison, clouds and contagion.", BaseSpellHint = "Ooze Bomb",
                    Tree = new[]
                    {
                        new TalentNode("pl_venom", "Venom", "+4% poison damage per rank", 4, 0, 1, null, null, "Ooze"),
                        new TalentNode("pl_bombforce", "Corrosive", "Ooze Bomb deals +10% more per rank", 2, 1, 0, "pl_venom", null, "BombOoze"),
                        new TalentNode("pl_bombspread", "Wide Burst", "Ooze Bomb cloud reaches +0.5 m per rank", 2, 1, 2, "pl_venom", null, "Guck"),
                        new TalentNode("pl_boneskin", "Bone Skin", "+4 armor per rank", 2, 2, 0, null, null, "BoneFragments"),
                        new TalentNode("pl_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 2, 2, 2, null, null, "Coal"),
                        new TalentNode("pl_notable", "Plaguebearer", "+10% poison damage and Ooze Bomb cooldown -1 s", 1, 3, 1, "pl_bombforce", NotableColor, "TrophyBlob"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // pes_cloudwaves and pes_notable both depend on pes_cloudforce, and
                            // pes_panlong depends on pes_panforce in the row above. After
                            // expansion, pes_omenforce (column 0) and pes_omenreach (column 1)
                            // take row 8, which pes_capstone occupied before it moved to row 11.
                            Name = "Pestilent", Role = "Area Damage",
                            Description = "The walking plague: Ooze Bomb, Toxic Cloud, Putrid Rain, Plague Nova and the Pandemic.",
                            CapstoneId = "pes_capstone",
                            Tree = new[]
                            {
                                new TalentNode("pes_pest", "Pestilence", "+3% poison damage per rank", 5, 0, 0, null, null, "Ooze"),
                                new TalentNode("pes_boneskin", "Bone Skin", "+4 armor per rank", 5, 0, 1, null, null, "BoneFragments"),
                                new TalentNode("pes_cloudforce", "Miasma", "Toxic Cloud deals +10% more per rank", 4, 1, 0, "pes_pest", null, "Guck"),
                                new TalentNode("pes_cloudwide", "Wide Cloud", "Toxic Cloud radius +1 m per rank", 3, 1, 1, null, null, "Ooze"),
                                new TalentNode("pes_cloudwaves", "Creeping Rot", "Toxic Cloud lasts +1 wave per rank", 2, 2, 0, "pes_cloudforce", null, "TrophyBonemass"),
                                new TalentNode("pes_rainforce", "Pandemic Rain", "Putrid Rain deals +10% more per rank", 5, 2, 1, null, null, "BombOoze"),
                                new TalentNode("pes_notable", "Plaguelord", "+10% poison damage and Toxic Cloud lasts +1 wave", 1, 3, 0, "pes_cloudforce", NotableColor, "TrophyBlob"),
                                new TalentNode("pes_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Coal"),
                                new TalentNode("pes_novaforce", "Virulent Nova", "Plague Nova deals +10% more per rank", 5, 4, 0, null, null, "Guck"),
                                new TalentNode("pes_novawide", "Spreading Nova", "Plague Nova radius +1 m per rank", 3, 4, 1, null, null, "Ooze"),
                                new TalentNode("pes_cloudfocus", "Swift Miasma", "Toxic Cloud cooldown -2 s per rank", 3, 5, 0, null, null, "Flint"),
                                new TalentNode("pes_vitality", "Grave Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("pes_panforce", "Great Pandemic", "Pandemic deals +8% more per rank", 5, 6, 0, null, null, "TrophyBonemass"),
                                new TalentNode("pes_panwide", "Wide Pandemic", "Pandemic covers +1 m per rank", 3, 6, 1, null, null, "Guck"),
                                new TalentNode("pes_panlong", "Lingering Death", "Pandemic lasts 5 s longer", 1, 7, 0, "pes_panforce", NotableColor, "TrophyBlob"),
                                new TalentNode("pes_panfocus", "Pandemic Focus", "Pandemic cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("pes_capstone", "Avatar of Pestilence", "Your capstone aura festers and ALL poison deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyBonemass"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Blightcaller", Role = "Single-Target Damage",
                            Description = "The virulent hand: Ooze Bomb, Plague Bolt, Toxic Cloud, Corrode and Putrid Rain.",
                            CapstoneId = "bli_capstone",
                            Tree = new[]
                            {
                                new TalentNode("bli_blight", "Blight", "+3% poison damage per rank", 5, 0, 0, null, null, "Ooze"),
                                new TalentNode("bli_boneskin", "Bone Skin", "+4 armor per rank", 5, 0, 1, null, null, "BoneFragments"),
                                new TalentNode("bli_boltforce", "Venom Bolt", "Plague Bolt deals +10% more per rank", 4, 1, 0, "bli_blight", null, "Guck"),
                                new TalentNode("bli_boltfocus", "Quick Bolt", "Plague Bolt cooldown -1 s per rank", 3, 1, 1, null, null, "Flint"),
                                new TalentNode("bli_corrodeforce", "Corrosion", "Corrode deals +10% more per rank", 5, 2, 0, "bli_boltforce", null, "Guck"),
                                new TalentNode("bli_corrodelong", "Festering", "Corrode lasts +2 s per rank", 3, 2, 1, null, null, "Entrails"),
                                new TalentNode("bli_notable", "Contagion", "+10% poison damage and Corrode spreads to a nearby enemy", 1, 3, 0, "bli_corrodeforce", NotableColor, "TrophyBlob"),
                                new TalentNode("bli_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Coal"),
                                new TalentNode("bli_cloudforce", "Miasma", "Toxic Cloud deals +10% more per rank", 4, 4, 0, null, null, "TrophyBonemass"),
                                new TalentNode("bli_bombforce", "Toxic Bombs", "Ooze Bomb deals +10% more per rank", 4, 4, 1, null, null, "BombOoze"),
                                new TalentNode("bli_boltpierce", "Rapid Venom", "Plague Bolt pierces +1 target per rank", 2, 5, 0, "bli_boltforce", null, "Ooze"),
                                new TalentNode("bli_vitality", "Grave Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("bli_rainforce", "Acid Rain", "Putrid Rain deals +8% more per rank", 5, 6, 0, null, null, "BombOoze"),
                                new TalentNode("bli_rainbombs", "Epidemic", "Putrid Rain drops +1 bomb per rank", 3, 6, 1, null, null, "BombOoze"),
                                new TalentNode("bli_venomlord", "Venomlord", "Corrode can critically fester (+damage)", 1, 7, 0, "bli_corrodeforce", NotableColor, "TrophyBlob"),
                                new TalentNode("bli_rainfocus", "Rain Focus", "Putrid Rain cooldown -2 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("bli_capstone", "Avatar of Blight", "Your capstone aura corrodes and ALL poison deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyBonemass"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Spirit", Color = "#7ec8b0",
                    Description = "The wailing dead: spirit damage and stolen life.", BaseSpellHint = "Life Drain",
                    Tree = new[]
                    {
                        new TalentNode("sp_spirit", "Spiritcaller", "+4% spirit damage per rank", 4, 0, 1, null, null, "TrophyWraith"),
                        new TalentNode("sp_drainforce", "Soul Leech", "Life Drain deals +10% more per rank", 2, 1, 0, "sp_spirit", null, "Bloodbag"),
                        new TalentNode("sp_drainheal", "Sanguine", "Life Drain heals +15% more per rank", 2, 1, 2, "sp_spirit", null, "MeadHealthMedium"),
                        new TalentNode("sp_boneskin", "Bone Skin", "+4 armor per rank", 2, 2, 0, null, null, "BoneFragments"),
                        new TalentNode("sp_gravevigor", "Grave Vigor", "+5% health regeneration per rank", 2, 2, 2, null, null, "MeadHealthMinor"),
                        new TalentNode("sp_notable", "Soulreaver", "+10% spirit damage and Life Drain cooldown -1 s", 1, 3, 1, "sp_drainforce", NotableColor, "TrophyWraith"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Reaper has two hand-written notables (rea_notable and rea_coillife)
                            // plus its capstone. After ExpandForLevel70 the tree holds these 17
                            // nodes and six generated rea_ nodes, 23 in all, and ValidIds collects
                            // every one of them for Necromancer.
                            Name = "Reaper", Role = "Drain / Sustain",
                            Description = "The soul harvester: Life Drain, Spectral Wave, Soul Rip, Bone Armor and Death Coil.",
                            CapstoneId = "rea_capstone",
                            Tree = new[]
                            {
                                new TalentNode("rea_reap", "Reaper", "+3% spirit damage per rank", 5, 0, 0, null, null, "TrophyWraith"),
                                new TalentNode("rea_boneskin", "Bone Skin", "+4 armor per rank", 5, 0, 1, null, null, "BoneFragments"),
                                new TalentNode("rea_waveforce", "Wailing Souls", "Spectral Wave deals +10% more per rank", 4, 1, 0, "rea_reap", null, "Entrails"),
                                new TalentNode("rea_drainheal", "Sanguine", "Life Drain heals +15% more per rank", 3, 1, 1, null, null, "MeadHealthMedium"),
                                new TalentNode("rea_ripforce", "Soul Render", "Soul Rip deals +10% more per rank", 5, 2, 0, "rea_waveforce", null, "TrophyWraith"),
                                new TalentNode("rea_ripheal", "Leeching Soul", "Soul Rip heals more per rank", 3, 2, 1, null, null, "Bloodbag"),
                                new TalentNode("rea_notable", "Soulreaper", "+10% spirit damage and Life Drain reaches +2 m", 1, 3, 0, "rea_ripforce", NotableColor, "TrophyWraith"),
                                new TalentNode("rea_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Coal"),
                                new TalentNode("rea_boneforce", "Bone Ward", "Bone Armor grants +6 armor per rank", 4, 4, 0, null, null, "BoneFragments"),
                                new TalentNode("rea_bonelong", "Lasting Bones", "Bone Armor lasts 10 s longer", 1, 4, 1, null, null, "TrophySkeleton"),
                                new TalentNode("rea_drainwide", "Wide Drain", "Life Drain radius +1 m per rank", 3, 5, 0, null, null, "Bloodbag"),
                                new TalentNode("rea_vitality", "Grave Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("rea_coilforce", "Death Coil Power", "Death Coil deals +8% more per rank", 5, 6, 0, null, null, "TrophyDraugr"),
                                new TalentNode("rea_coilheal", "Vampiric Coil", "Death Coil heals more per rank", 3, 6, 1, null, null, "MeadHealthMedium"),
                                new TalentNode("rea_coillife", "Soul Harvest", "Death Coil heals you for every enemy struck", 1, 7, 0, "rea_coilforce", NotableColor, "Bloodbag"),
                                new TalentNode("rea_coilfocus", "Coil Focus", "Death Coil cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("rea_capstone", "Avatar of Souls", "Your capstone aura drains and ALL spirit deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyWraith"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Banshee", Role = "Area Burst",
                            Description = "The screaming ghost: Life Drain, Spectral Wave, Wail, Spirit Nova and the Spectral Storm.",
                            CapstoneId = "ban_capstone",
                            Tree = new[]
                            {
                                new TalentNode("ban_wail", "Wailing", "+3% spirit damage per rank", 5, 0, 0, null, null, "TrophyWraith"),
                                new TalentNode("ban_boneskin", "Bone Skin", "+4 armor per rank", 5, 0, 1, null, null, "BoneFragments"),
                                new TalentNode("ban_waveforce", "Screaming Souls", "Spectral Wave deals +10% more per rank", 4, 1, 0, "ban_wail", null, "Entrails"),
                                new TalentNode("ban_wavewide", "Wide Wave", "Spectral Wave radius +1 m per rank", 3, 1, 1, null, null, "TrophyDraugr"),
                                new TalentNode("ban_wailforce", "Terror", "Wail deals +10% more per rank", 5, 2, 0, "ban_waveforce", null, "TrophyDraugr"),
                                new TalentNode("ban_wailfear", "Dread", "Wail repels enemies harder per rank", 2, 2, 1, null, null, "Entrails"),
                                new TalentNode("ban_notable", "Deathshriek", "+10% spirit damage and Wail cooldown -2 s", 1, 3, 0, "ban_wailforce", NotableColor, "TrophyWraith"),
                                new TalentNode("ban_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Coal"),
                                new TalentNode("ban_novaforce", "Spirit Nova Power", "Spirit Nova deals +10% more per rank", 5, 4, 0, null, null, "TrophyWraith"),
                                new TalentNode("ban_novawide", "Wide Nova", "Spirit Nova radius +1 m per rank", 3, 4, 1, null, null, "TrophyDraugr"),
                                new TalentNode("ban_wavefocus", "Swift Wave", "Spectral Wave cooldown -2 s per rank", 3, 5, 0, null, null, "Flint"),
                                new TalentNode("ban_vitality", "Grave Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("ban_stormforce", "Spectral Rain", "Spectral Storm deals +8% more per rank", 5, 6, 0, null, null, "TrophyDraugrElite"),
                                new TalentNode("ban_stormwide", "Wide Storm", "Spectral Storm covers +1 m per rank", 3, 6, 1, null, null, "Entrails"),
                                new TalentNode("ban_stormcount", "Restless Dead", "Spectral Storm calls 4 more spirits", 1, 7, 0, "ban_stormforce", NotableColor, "TrophyDraugrElite"),
                                new TalentNode("ban_stormfocus", "Storm Focus", "Spectral Storm cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("ban_capstone", "Avatar of the Banshee", "Your capstone aura screams and ALL spirit deals +20% more", 1, 8, 0, null, CapstoneColor, "TrophyWraith"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Bone", Color = "#d8d0b8",
                    Description = "The risen dead: skeletons that fight for you.", BaseSpellHint = "Summon Skeleton",
                    Tree = new[]
                    {
                        new TalentNode("bn_mastery", "Necromastery", "Your minions deal +5% more damage per rank", 4, 0, 1, null, null, "TrophySkeleton"),
                        new TalentNode("bn_summonfocus", "Swift Summon", "Summon Skeleton cooldown -1 s per rank", 2, 1, 0, "bn_mastery", null, "Flint"),
                        new TalentNode("bn_bonearmor", "Bone Skin", "+4 armor per rank", 2, 1, 2, "bn_mastery", null, "BoneFragments"),
                        new TalentNode("bn_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 2, 2, 0, null, null, "Coal"),
                        new TalentNode("bn_vitality", "Grave Vigor", "+5% health regeneration per rank", 2, 2, 2, null, null, "MeadHealthMinor"),
                        new TalentNode("bn_notable", "Gravecaller", "+1 max skeleton and your minions deal +10% more damage", 1, 3, 1, "bn_summonfocus", NotableColor, "TrophySkeletonPoison"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Bonelord is calling 0 of Bone, Necromancer branch 2, keyed
                            // "calling.Necromancer.2.0". Only one chain is wired here: bl_command
                            // gates bl_horde, which gates bl_hordeforce, which gates bl_notable.
                            // Every other hand-written node in this tree has a null gate.
                            Name = "Bonelord", Role = "Minion Horde",
                            Description = "The master of the horde: Summon Skeleton, Bone Armor, Raise Horde, Army of the Dead and the Bone Storm.",
                            CapstoneId = "bl_capstone",
                            Tree = new[]
                            {
                                new TalentNode("bl_command", "Bonecaller", "+3% minion damage per rank", 5, 0, 0, null, null, "TrophySkeleton"),
                                new TalentNode("bl_boneskin", "Bone Skin", "+4 armor per rank", 5, 0, 1, null, null, "BoneFragments"),
                                new TalentNode("bl_horde", "Growing Horde", "+1 max skeleton per rank", 2, 1, 0, "bl_command", null, "TrophySkeleton"),
                                new TalentNode("bl_summonfocus", "Swift Raise", "Summon Skeleton cooldown -1 s per rank", 3, 1, 1, null, null, "Flint"),
                                new TalentNode("bl_hordeforce", "Mass Raise", "Raise Horde summons +1 skeleton per rank", 3, 2, 0, "bl_horde", null, "TrophySkeletonPoison"),
                                new TalentNode("bl_might", "Grave Might", "+3% minion damage per rank", 5, 2, 1, null, null, "TrophySkeleton"),
                                new TalentNode("bl_notable", "Skeletal Legion", "+1 max skeleton and your minions deal +10% more damage", 1, 3, 0, "bl_hordeforce", NotableColor, "TrophySkeletonPoison"),
                                new TalentNode("bl_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Coal"),
                                new TalentNode("bl_boneforce", "Bone Ward", "Bone Armor grants +6 armor per rank", 4, 4, 0, null, null, "BoneFragments"),
                                new TalentNode("bl_bonelong", "Lasting Bones", "Bone Armor lasts 10 s longer", 1, 4, 1, null, null, "TrophySkeleton"),
                                new TalentNode("bl_endless", "Endless Legion", "Army of the Dead raises +1 skeleton per rank", 3, 5, 0, null, null, "TrophyDraugrElite"),
                                new TalentNode("bl_vitality", "Grave Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("bl_armylong", "Enduring Army", "Army of the Dead lasts +15 s per rank", 2, 6, 0, null, null, "TrophyDraugrElite"),
                                new TalentNode("bl_stormforce", "Bone Storm Power", "Bone Storm deals +8% more per rank", 5, 6, 1, null, null, "TrophyDraugrElite"),
                                new TalentNode("bl_stormwide", "Wide Storm", "Bone Storm covers +1 m per rank", 3, 7, 0, null, null, "BoneFragments"),
                                new TalentNode("bl_stormfocus", "Storm Focus", "Bone Storm cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("bl_capstone", "Avatar of Bone", "+1 max skeleton and ALL your minions deal +20% more damage", 1, 8, 0, null, CapstoneColor, "TrophySkeletonPoison"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Death Knight", Role = "Elite Minion",
                            Description = "The bonded champion: Summon Skeleton, Summon Revenant, Bone Armor, Bone Pact and the Death Pact.",
                            CapstoneId = "dk_capstone",
                            Tree = new[]
                            {
                                new TalentNode("dk_might", "Deathbound", "+3% minion damage per rank", 5, 0, 0, null, null, "TrophySkeletonPoison"),
                                new TalentNode("dk_boneskin", "Bone Skin", "+4 armor per rank", 5, 0, 1, null, null, "BoneFragments"),
                                new TalentNode("dk_revenant", "Revenant Lord", "Summon Revenant minions are +10% stronger per rank", 4, 1, 0, "dk_might", null, "TrophySkeletonPoison"),
                                new TalentNode("dk_swiftsummon", "Swift Revenant", "Summon Revenant cooldown -2 s per rank", 2, 1, 1, null, null, "Flint"),
                                new TalentNode("dk_elite", "Grave Elite", "+4% minion damage per rank", 5, 2, 0, "dk_revenant", null, "TrophySkeleton"),
                                new TalentNode("dk_bonehp", "Bound Bones", "Your Revenants have +15% health per rank", 3, 2, 1, null, null, "TrophySkeleton"),
                                new TalentNode("dk_notable", "Death Knight", "+10% minion damage and Bone Armor grants +8 armor", 1, 3, 0, "dk_elite", NotableColor, "TrophySkeletonPoison"),
                                new TalentNode("dk_darkmind", "Dark Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Coal"),
                                new TalentNode("dk_boneforce", "Bone Ward", "Bone Armor grants +6 armor per rank", 4, 4, 0, null, null, "BoneFragments"),
                                new TalentNode("dk_bonelong", "Lasting Bones", "Bone Armor lasts 10 s longer", 1, 4, 1, null, null, "TrophySkeleton"),
                                new TalentNode("dk_pactfury", "Pact Fury", "Bone Pact grants +5% more minion damage per rank", 3, 5, 0, null, null, "TrophySkeletonPoison"),
                                new TalentNode("dk_vitality", "Grave Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("dk_pactheal", "Dark Bond", "Bone Pact heals your minions more per rank", 3, 6, 0, null, null, "MeadHealthMedium"),
                                new TalentNode("dk_pactforce", "Deathpact Power", "Death Pact deals +8% more per rank", 5, 6, 1, null, null, "TrophyDraugr"),
                                new TalentNode("dk_pactwide", "Wide Deathpact", "Death Pact covers +1 m per rank", 3, 7, 0, null, null, "BoneFragments"),
                                new TalentNode("dk_pactfocus", "Deathpact Focus", "Death Pact cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("dk_capstone", "Avatar of Death", "Your minions deal +20% more damage and Death Pact also heals you", 1, 8, 0, null, CapstoneColor, "TrophySkeletonPoison"),
                            },
                        },
                    },
                },
            },
            [PlayerClass.Druid] = new[]
            {
                new BranchDef
                {
                    // Druid's first branch, index 0. Here the notable ws_notable is gated by
                    // ws_swiftshift, the row-1 node on the left (column 0). The Mage Fire tray
                    // instead gates its notable from the right-hand node, so which side leads to
                    // the notable varies per tray.
                    Name = "Wild Shape", Color = "#7fbf5f",
                    Description = "The shapeshifter: become the beast — wolf, bear, raven.", BaseSpellHint = "Raven Form",
                    Tree = new[]
                    {
                        new TalentNode("ws_wild", "Wild Instinct", "+4% damage in animal form per rank", 4, 0, 1, null, null, "TrophyWolf"),
                        new TalentNode("ws_swiftshift", "Swift Shift", "Shapeshift cooldown -1 s per rank", 2, 1, 0, "ws_wild", null, "Feathers"),
                        new TalentNode("ws_thickhide", "Thick Hide", "+4 armor in animal form per rank", 2, 1, 2, "ws_wild", null, "TrollHide"),
                        new TalentNode("ws_endurance", "Feral Vigor", "+5% health regeneration per rank", 2, 2, 0, null, null, "MeadHealthMinor"),
                        new TalentNode("ws_swift", "Fleet", "-6% run stamina drain in animal form per rank", 2, 2, 2, null, null, "Feathers"),
                        new TalentNode("ws_notable", "Primal Bond", "Shapeshifting heals you 15% (6 s cooldown) and your form abilities deal +10%", 1, 3, 1, "ws_swiftshift", NotableColor, "TrophyWolf"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Row 6 holds ww_moonlong in column 0 and the notable ww_packlead in
                            // column 1, so notables are not bound to a column. ww_capstone is the
                            // only row-8 node until expansion moves it to row 11 and places
                            // ww_omenforce and ww_omenreach there.
                            Name = "Werewolf", Role = "Agile Melee",
                            Description = "The wolf within: Raven Form, Wolf Form, Pounce, Savage Rend and the Blood Moon.",
                            CapstoneId = "ww_capstone",
                            Tree = new[]
                            {
                                new TalentNode("ww_claws", "Razor Claws", "+3% form damage per rank", 5, 0, 0, null, null, "TrophyWolf"),
                                new TalentNode("ww_thickfur", "Thick Fur", "+4 armor in form per rank", 5, 0, 1, null, null, "TrollHide"),
                                new TalentNode("ww_wolfpower", "Feral Strength", "Wolf Form melee +5% per rank", 4, 1, 0, "ww_claws", null, "TrophyWolf"),
                                new TalentNode("ww_swift", "Fleetfoot", "-6% run stamina drain in Wolf Form per rank", 3, 1, 1, null, null, "Feathers"),
                                new TalentNode("ww_pounceforce", "Vicious Pounce", "Pounce deals +10% more per rank", 5, 2, 0, "ww_wolfpower", null, "TrophyWolf"),
                                new TalentNode("ww_pouncefar", "Long Leap", "Pounce reaches +2 m per rank", 3, 2, 1, null, null, "Feathers"),
                                new TalentNode("ww_notable", "Alpha", "+10% form damage and -10% run stamina drain in Wolf Form", 1, 3, 0, "ww_pounceforce", NotableColor, "TrophyWolf"),
                                new TalentNode("ww_vigor", "Feral Vigor", "+5% health regeneration per rank", 4, 3, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("ww_rendforce", "Deep Wounds", "Savage Rend bleed +10% per rank", 5, 4, 0, null, null, "Entrails"),
                                new TalentNode("ww_rendlong", "Hemorrhage", "Savage Rend bleeds +1 tick per rank", 3, 4, 1, null, null, "Entrails"),
                                new TalentNode("ww_bloodheal", "Bloodthirst", "Heal when you make a foe bleed per rank", 3, 5, 0, null, null, "Bloodbag"),
                                new TalentNode("ww_moonforce", "Blood Moon Power", "Blood Moon grants +5% attack per rank", 5, 5, 1, null, null, "TrophyWolf"),
                                new TalentNode("ww_moonlong", "Endless Hunt", "Blood Moon lasts +3 s per rank", 3, 6, 0, null, null, "Feathers"),
                                new TalentNode("ww_packlead", "Pack Leader", "Blood Moon also empowers nearby allies", 1, 6, 1, "ww_moonforce", NotableColor, "TrophyWolf"),
                                new TalentNode("ww_moonfocus", "Lunar Focus", "Blood Moon cooldown -5 s per rank", 3, 7, 0, null, null, "Feathers"),
                                new TalentNode("ww_vigor2", "Wild Endurance", "+5% health regeneration per rank", 3, 7, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("ww_capstone", "Avatar of the Wolf", "Your form deals +20% and your bleeds spread to nearby foes", 1, 8, 0, null, CapstoneColor, "TrophyWolf"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Werebear", Role = "Heavy Bruiser",
                            Description = "The bear's fury: Raven Form, Bear Form, Maul, Thunderous Roar and the Rampage.",
                            CapstoneId = "wb_capstone",
                            Tree = new[]
                            {
                                new TalentNode("wb_might", "Crushing Paws", "+3% form damage per rank", 5, 0, 0, null, null, "TrophyBoar"),
                                new TalentNode("wb_hide", "Thick Hide", "+5 armor in form per rank", 5, 0, 1, null, null, "TrollHide"),
                                new TalentNode("wb_bearpower", "Bear Strength", "Bear Form melee +5% per rank", 4, 1, 0, "wb_might", null, "TrophyBoar"),
                                new TalentNode("wb_health", "Bear Constitution", "+5% max health in Bear Form per rank", 3, 1, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("wb_maulforce", "Brutal Maul", "Maul deals +10% more per rank", 5, 2, 0, "wb_bearpower", null, "SledgeStagbreaker"),
                                new TalentNode("wb_maulwide", "Wide Swipe", "Maul arc +1 m per rank", 3, 2, 1, null, null, "SledgeStagbreaker"),
                                new TalentNode("wb_notable", "Dire Bear", "+10% form damage and +20 armor in Bear Form", 1, 3, 0, "wb_maulforce", NotableColor, "TrophyBoar"),
                                new TalentNode("wb_vigor", "Feral Vigor", "+5% health regeneration per rank", 4, 3, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("wb_roarforce", "Deafening Roar", "Thunderous Roar deals +10% more per rank", 5, 4, 0, null, null, "TrophyBoar"),
                                new TalentNode("wb_roarwide", "Booming Roar", "Thunderous Roar radius +1 m per rank", 3, 4, 1, null, null, "SledgeStagbreaker"),
                                new TalentNode("wb_thorns", "Spiked Hide", "Reflect damage to attackers in Bear Form per rank", 3, 5, 0, null, null, "Thistle"),
                                new TalentNode("wb_rampforce", "Unstoppable", "Rampage deals +8% more per rank", 5, 5, 1, null, null, "SledgeStagbreaker"),
                                new TalentNode("wb_rampfar", "Thundering Charge", "Rampage reaches +2 m per rank", 3, 6, 0, null, null, "Feathers"),
                                new TalentNode("wb_rampstun", "Flatten", "Rampage knocks foes down", 1, 6, 1, "wb_rampforce", NotableColor, "TrophyBoar"),
                                new TalentNode("wb_rampfocus", "Rampage Focus", "Rampage cooldown -5 s per rank", 3, 7, 0, null, null, "Feathers"),
                                new TalentNode("wb_health2", "Ironbark", "+5% max health in Bear Form per rank", 3, 7, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("wb_capstone", "Avatar of the Bear", "Your form deals +20% and you take -15% damage in Bear Form", 1, 8, 0, null, CapstoneColor, "TrophyBoar"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Warden", Color = "#e6c86a",
                    Description = "The wild's voice: blessings, auras and beast companions.", BaseSpellHint = "Forest Blessing",
                    Tree = new[]
                    {
                        new TalentNode("wd_wisdom", "Nature's Wisdom", "+5% buff duration per rank", 4, 0, 1, null, null, "AncientSeed"),
                        new TalentNode("wd_reach", "Far Voice", "Buff radius +1 m per rank", 2, 1, 0, "wd_wisdom", null, "Feathers"),
                        new TalentNode("wd_vigor", "Warden's Vigor", "+5% health regeneration per rank", 2, 1, 2, "wd_wisdom", null, "MeadHealthMinor"),
                        new TalentNode("wd_focus", "Deep Roots", "+5% eitr regeneration per rank", 2, 2, 0, null, null, "Eitr"),
                        new TalentNode("wd_grace", "Windborne", "-8% run stamina drain per rank", 2, 2, 2, null, null, "Feathers"),
                        new TalentNode("wd_notable", "Wildspeaker", "Your blessings are 15% stronger and last longer", 1, 3, 1, "wd_reach", NotableColor, "AncientSeed"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // The left column chains sk_voice, sk_reach, sk_windgrace and the
                            // notable sk_notable, each gated by the node one row above.
                            // Separately, the notable sk_warlong at row 7 is gated by sk_warforce
                            // at row 6. The remaining hand-written nodes have no gate.
                            Name = "Skald", Role = "Group Buffs",
                            Description = "The battle-singer: Forest Blessing, Wind's Grace, Nature's Fury, Forest's Embrace and the War Song.",
                            CapstoneId = "sk_capstone",
                            Tree = new[]
                            {
                                new TalentNode("sk_voice", "Skald's Voice", "+3% buff duration per rank", 5, 0, 0, null, null, "AncientSeed"),
                                new TalentNode("sk_hide", "Barkskin", "+4 armor per rank", 5, 0, 1, null, null, "TrollHide"),
                                new TalentNode("sk_reach", "Carrying Voice", "Buff radius +1 m per rank", 3, 1, 0, "sk_voice", null, "Feathers"),
                                new TalentNode("sk_blessforce", "Inspiring", "Forest Blessing grants +2% attack per rank", 4, 1, 1, null, null, "AncientSeed"),
                                new TalentNode("sk_windgrace", "Tailwind", "Wind's Grace lasts +3 s per rank", 3, 2, 0, "sk_reach", null, "Feathers"),
                                new TalentNode("sk_furyforce", "War Rhythm", "Nature's Fury empowers +3% more per rank", 4, 2, 1, null, null, "Thistle"),
                                new TalentNode("sk_notable", "Warchanter", "+10% buff strength and buffs last +5 s", 1, 3, 0, "sk_windgrace", NotableColor, "AncientSeed"),
                                new TalentNode("sk_focus", "Deep Roots", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("sk_embraceforce", "Nurturing Song", "Forest's Embrace heals +8% more per rank", 4, 4, 0, null, null, "Honey"),
                                new TalentNode("sk_embracelong", "Evergreen Song", "Forest's Embrace regen lasts +5 s per rank", 3, 4, 1, null, null, "Honey"),
                                new TalentNode("sk_vigor", "Warden's Vigor", "+5% health regeneration per rank", 5, 5, 0, null, null, "MeadHealthMinor"),
                                new TalentNode("sk_furylong", "Lasting Fury", "Nature's Fury lasts +3 s per rank", 3, 5, 1, null, null, "Thistle"),
                                new TalentNode("sk_warforce", "Battle Hymn", "War Song grants +2% attack per rank", 5, 6, 0, null, null, "AncientSeed"),
                                new TalentNode("sk_warwide", "Resounding", "War Song radius +1 m per rank", 3, 6, 1, null, null, "Feathers"),
                                new TalentNode("sk_warlong", "Anthem", "War Song lasts +8 s", 1, 7, 0, "sk_warforce", NotableColor, "AncientSeed"),
                                new TalentNode("sk_warfocus", "Song Focus", "War Song cooldown -5 s per rank", 3, 7, 1, null, null, "Feathers"),
                                new TalentNode("sk_capstone", "Avatar of the Song", "Your blessings are +20% stronger and reach +3 m", 1, 8, 0, null, CapstoneColor, "AncientSeed"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Beastmaster", Role = "Animal Companions",
                            Description = "The pack-leader: Forest Blessing, Summon Wolf, Summon Bear, Forest's Embrace and the Call of the Wild.",
                            CapstoneId = "bm_capstone",
                            Tree = new[]
                            {
                                new TalentNode("bm_kinship", "Beast Kinship", "+4% companion damage per rank", 5, 0, 0, null, null, "TrophyWolf"),
                                new TalentNode("bm_hide", "Barkskin", "+4 armor per rank", 5, 0, 1, null, null, "TrollHide"),
                                new TalentNode("bm_wolfpower", "Wolf Pack", "Summon Wolf companions are +5% stronger per rank", 4, 1, 0, "bm_kinship", null, "TrophyWolf"),
                                new TalentNode("bm_summonfocus", "Swift Call", "Summon Wolf/Bear cooldown -1 s per rank", 3, 1, 1, null, null, "Feathers"),
                                new TalentNode("bm_bearpower", "Dire Companion", "Summon Bear companions are +5% stronger per rank", 4, 2, 0, "bm_wolfpower", null, "TrophyBoar"),
                                new TalentNode("bm_beasthp", "Thick Pelts", "Companions have +10% health per rank", 3, 2, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("bm_notable", "Alpha Bond", "+1 max companion and companions deal +10% more damage", 1, 3, 0, "bm_bearpower", NotableColor, "TrophyWolf"),
                                new TalentNode("bm_focus", "Deep Roots", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("bm_might", "Feral Might", "+4% companion damage per rank", 5, 4, 0, null, null, "TrophyBoar"),
                                new TalentNode("bm_vigor", "Warden's Vigor", "+5% health regeneration per rank", 4, 4, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("bm_wolfcount", "Growing Pack", "+1 max companion per rank", 2, 5, 0, null, null, "TrophyWolf"),
                                new TalentNode("bm_embraceforce", "Heart of the Wild", "Forest's Embrace heals +8% more per rank", 5, 5, 1, null, null, "Honey"),
                                new TalentNode("bm_callcount", "Great Pack", "Call of the Wild summons +1 wolf per rank", 3, 6, 0, null, null, "TrophyWolf"),
                                new TalentNode("bm_calllong", "Enduring Pack", "Call of the Wild lasts +15 s per rank", 2, 6, 1, null, null, "Feathers"),
                                new TalentNode("bm_callpower", "Rabid Pack", "Call of the Wild wolves deal +8% more per rank", 5, 7, 0, null, null, "TrophyWolf"),
                                new TalentNode("bm_callfocus", "Pack Focus", "Call of the Wild cooldown -5 s per rank", 3, 7, 1, null, null, "Feathers"),
                                new TalentNode("bm_capstone", "Avatar of the Wild", "+1 max companion and ALL companions deal +20% more damage", 1, 8, 0, null, CapstoneColor, "TrophyWolf"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Restoration", Color = "#6ac8a0",
                    Description = "The mender: direct heals and lingering growth.", BaseSpellHint = "Regrowth",
                    Tree = new[]
                    {
                        new TalentNode("rs_mending", "Mending", "+4% healing done per rank", 4, 0, 1, null, null, "Dandelion"),
                        new TalentNode("rs_reach", "Wide Care", "Heal radius +1 m per rank", 2, 1, 0, "rs_mending", null, "Feathers"),
                        new TalentNode("rs_focus", "Deep Roots", "+5% eitr regeneration per rank", 2, 1, 2, "rs_mending", null, "Eitr"),
                        new TalentNode("rs_vigor", "Lifebloom", "+5% health regeneration per rank", 2, 2, 0, null, null, "MeadHealthMinor"),
                        new TalentNode("rs_thickhide", "Barkskin", "+4 armor per rank", 2, 2, 2, null, null, "TrollHide"),
                        new TalentNode("rs_notable", "Lifewarden", "Your heals are 15% stronger and cost less", 1, 3, 1, "rs_reach", NotableColor, "Dandelion"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Restoration is Druid branch 2 and Lifekeeper its calling 0. A
                            // Lifekeeper therefore saves "2" and "0" under the two keys and gets
                            // the LocKey "calling.Druid.2.0". The prefix "lif" comes from its
                            // capstone id.
                            Name = "Lifekeeper", Role = "Group Healer",
                            Description = "The life-giver: Regrowth, Healing Bloom, Forest's Embrace, Wrath of Yggdrasil and Tranquility.",
                            CapstoneId = "lif_capstone",
                            Tree = new[]
                            {
                                new TalentNode("lif_grace", "Green Hands", "+3% healing done per rank", 4, 0, 0, null, null, "Dandelion"),
                                new TalentNode("lif_hide", "Barkskin", "+4 armor per rank", 5, 0, 1, null, null, "TrollHide"),
                                new TalentNode("lif_regrow", "Blooming Life", "Regrowth heals +8% more per rank", 4, 1, 0, "lif_grace", null, "Raspberry"),
                                new TalentNode("lif_regrowfocus", "Swift Mending", "Regrowth cooldown -1 s per rank", 2, 1, 1, null, null, "Flint"),
                                new TalentNode("lif_bloomforce", "Lush Bloom", "Healing Bloom heals +10% more per rank", 4, 2, 0, "lif_regrow", null, "Raspberry"),
                                new TalentNode("lif_bloomwide", "Wide Meadow", "Healing Bloom radius +1 m per rank", 3, 2, 1, null, null, "Honey"),
                                new TalentNode("lif_notable", "Lifebloom", "+10% healing and Healing Bloom cooldown -3 s", 1, 3, 0, "lif_bloomforce", NotableColor, "Raspberry"),
                                new TalentNode("lif_focus", "Focus", "-5% ability stamina cost per rank", 4, 3, 1, null, null, "GreydwarfEye"),
                                new TalentNode("lif_embraceforce", "Heart of the Forest", "Forest's Embrace heals +8% more per rank", 4, 4, 0, null, null, "Honey"),
                                new TalentNode("lif_embracelong", "Evergreen", "Forest's Embrace regen lasts +5 s per rank", 3, 4, 1, null, null, "Honey"),
                                new TalentNode("lif_vigor", "Renewal", "+5% health regeneration per rank", 3, 5, 0, null, null, "MeadHealthMinor"),
                                new TalentNode("lif_bloomlong", "Perennial", "Healing Bloom lasts +3 s per rank", 3, 5, 1, null, null, "Raspberry"),
                                new TalentNode("lif_yggforce", "Yggdrasil's Favor", "Wrath of Yggdrasil heals +12% more per rank", 4, 6, 0, null, null, "YggdrasilWood"),
                                new TalentNode("lif_yggwide", "World Canopy", "Wrath of Yggdrasil radius +1 m per rank", 3, 6, 1, null, null, "YggdrasilWood"),
                                new TalentNode("lif_tranforce", "Serenity", "Tranquility heals +10% more per rank", 4, 7, 0, null, null, "Honey"),
                                new TalentNode("lif_tranfocus", "Tranquil Focus", "Tranquility cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("lif_capstone", "Avatar of Life", "Your heals are +20% stronger and reach +3 m", 1, 8, 0, null, CapstoneColor, "TrophyAbomination"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Grovekeeper", Role = "Sustain / Defense",
                            Description = "The grove-warden: Regrowth, Healing Bloom, Grasping Roots, Wind's Grace and the Barkward.",
                            CapstoneId = "gk_capstone",
                            Tree = new[]
                            {
                                new TalentNode("gk_growth", "Nature's Gift", "+3% healing done per rank", 4, 0, 0, null, null, "Dandelion"),
                                new TalentNode("gk_hide", "Ironbark", "+5 armor per rank", 5, 0, 1, null, null, "TrollHide"),
                                new TalentNode("gk_regrow", "Rejuvenation", "Regrowth heals +8% more per rank", 4, 1, 0, "gk_growth", null, "Raspberry"),
                                new TalentNode("gk_regrowfocus", "Swift Rejuv", "Regrowth cooldown -1 s per rank", 2, 1, 1, null, null, "Flint"),
                                new TalentNode("gk_bloomforce", "Verdant Bloom", "Healing Bloom heals +10% more per rank", 5, 2, 0, "gk_regrow", null, "Raspberry"),
                                new TalentNode("gk_bloomlong", "Perennial", "Healing Bloom lasts +3 s per rank", 3, 2, 1, null, null, "Honey"),
                                new TalentNode("gk_notable", "Grovewarden", "+10% healing and Healing Bloom radius +2 m", 1, 3, 0, "gk_bloomforce", NotableColor, "Raspberry"),
                                new TalentNode("gk_focus", "Deep Focus", "-5% ability stamina cost per rank", 4, 3, 1, null, null, "GreydwarfEye"),
                                new TalentNode("gk_rootforce", "Strangling Roots", "Grasping Roots deals +10% more per rank", 4, 4, 0, null, null, "Root"),
                                new TalentNode("gk_rootwide", "Creeping Roots", "Grasping Roots radius +1 m per rank", 3, 4, 1, null, null, "Root"),
                                new TalentNode("gk_rootheal", "Life Thorns", "Grasping Roots heals you per enemy hit", 1, 5, 0, "gk_rootforce", NotableColor, "Bloodbag"),
                                new TalentNode("gk_vigor", "Lifebloom", "+5% health regeneration per rank", 4, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("gk_windforce", "Tailwind", "Wind's Grace lasts +3 s per rank", 3, 6, 0, null, null, "Feathers"),
                                new TalentNode("gk_barkforce", "Bark Ward", "Barkward grants +5 armor per rank", 5, 6, 1, null, null, "TrollHide"),
                                new TalentNode("gk_barkwide", "Sheltering Grove", "Barkward radius +1 m per rank", 3, 7, 0, null, null, "Feathers"),
                                new TalentNode("gk_barkfocus", "Ward Focus", "Barkward cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("gk_capstone", "Avatar of the Grove", "Your heals are +15% stronger and Barkward also regenerates the group", 1, 8, 0, null, CapstoneColor, "TrophyAbomination"),
                            },
                        },
                    },
                },
            },
            [PlayerClass.Einherjar] = new[]
            {
                new BranchDef
                {
                    // Einherjar's first branch. Display names may repeat freely: Stormherald's and
                    // Mage Tempest's capstones are both called "Avatar of the Tempest". Only ids
                    // matter for lookup, and only within one class, because ValidIds and FindDef
                    // are scoped per PlayerClass.
                    Name = "Storm", Color = "#7ec8f0",
                    Description = "Thor's fury: bolts of lightning that smite from afar.", BaseSpellHint = "Thunderbolt",
                    Tree = new[]
                    {
                        new TalentNode("sto_charge", "Storm Charged", "+4% lightning damage per rank", 4, 0, 1, null, null, "Thunderstone"),
                        new TalentNode("sto_boltfocus", "Quick Bolt", "Thunderbolt cooldown -1 s per rank", 2, 1, 0, "sto_charge", null, "Flint"),
                        new TalentNode("sto_ward", "Storm Ward", "+4 armor per rank", 2, 1, 2, "sto_charge", null, "ArmorIronChest"),
                        new TalentNode("sto_focus", "Charged Mind", "+5% eitr regeneration per rank", 2, 2, 0, null, null, "Eitr"),
                        new TalentNode("sto_vigor", "Storm Vigor", "+5% health regeneration per rank", 2, 2, 2, null, null, "MeadHealthMinor"),
                        new TalentNode("sto_notable", "Thunderlord", "+10% lightning and Thunderbolt chains to a second foe", 1, 3, 1, "sto_boltfocus", NotableColor, "StaffLightning"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // thu_notable at row 3 closes a four-step left-column chain: thu_bolt
                            // gates thu_boltforce, which gates thu_judgeforce, which gates
                            // thu_notable. thu_judgetwin at row 2 has no gate, and neither does
                            // any node below row 3 in this tree.
                            Name = "Thunderer", Role = "Single-Target Lightning",
                            Description = "Thor's chosen: Thunderbolt, Judgement, Sky Dive, Thunderclap and Ragnarök.",
                            CapstoneId = "thu_capstone",
                            Tree = new[]
                            {
                                new TalentNode("thu_bolt", "Thunderer", "+3% lightning damage per rank", 5, 0, 0, null, null, "Thunderstone"),
                                new TalentNode("thu_ward", "Storm Ward", "+4 armor per rank", 5, 0, 1, null, null, "ArmorIronChest"),
                                new TalentNode("thu_boltforce", "Charged Bolt", "Thunderbolt deals +10% more per rank", 4, 1, 0, "thu_bolt", null, "StaffLightning"),
                                new TalentNode("thu_boltfocus", "Quick Bolt", "Thunderbolt cooldown -1 s per rank", 3, 1, 1, null, null, "Flint"),
                                new TalentNode("thu_judgeforce", "Thor's Judgement", "Judgement deals +10% more per rank", 5, 2, 0, "thu_boltforce", null, "Thunderstone"),
                                new TalentNode("thu_judgetwin", "Twin Bolts", "Judgement strikes twice", 1, 2, 1, null, null, "StaffLightning"),
                                new TalentNode("thu_notable", "Lightning Lord", "+10% lightning and Judgement radius +2 m", 1, 3, 0, "thu_judgeforce", NotableColor, "StaffLightning"),
                                new TalentNode("thu_focus", "Charged Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("thu_diveforce", "Thunder Dive", "Sky Dive deals +10% more per rank", 4, 4, 0, null, null, "Feathers"),
                                new TalentNode("thu_divefar", "Long Dive", "Sky Dive reaches +2 m per rank", 3, 4, 1, null, null, "Feathers"),
                                new TalentNode("thu_clapforce", "Thunderclap Power", "Thunderclap deals +10% more per rank", 5, 5, 0, null, null, "StaffLightning"),
                                new TalentNode("thu_clapwide", "Wide Clap", "Thunderclap radius +1 m per rank", 3, 5, 1, null, null, "Thunderstone"),
                                new TalentNode("thu_clapfocus", "Clap Focus", "Thunderclap cooldown -2 s per rank", 3, 6, 0, null, null, "Flint"),
                                new TalentNode("thu_vigor", "Storm Vigor", "+5% health regeneration per rank", 4, 6, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("thu_ragforce", "Ragnarök Power", "Ragnarök deals +8% more per rank", 5, 7, 0, null, null, "TrophyDragonQueen"),
                                new TalentNode("thu_ragfocus", "Ragnarök Focus", "Ragnarök cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("thu_capstone", "Avatar of the Storm", "Your lightning deals +20% and Judgement chains across foes", 1, 8, 0, null, CapstoneColor, "Thunderstone"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Stormherald", Role = "Area Lightning",
                            Description = "The storm made war: Thunderbolt, Judgement, Thunderstorm, Aegis and Ragnarök.",
                            CapstoneId = "shr_capstone",
                            Tree = new[]
                            {
                                new TalentNode("shr_bolt", "Stormherald", "+3% lightning damage per rank", 5, 0, 0, null, null, "Thunderstone"),
                                new TalentNode("shr_ward", "Storm Ward", "+4 armor per rank", 5, 0, 1, null, null, "ArmorIronChest"),
                                new TalentNode("shr_judgeforce", "Herald's Judgement", "Judgement deals +10% more per rank", 4, 1, 0, "shr_bolt", null, "Thunderstone"),
                                new TalentNode("shr_judgewide", "Wide Judgement", "Judgement radius +1 m per rank", 3, 1, 1, null, null, "StaffLightning"),
                                new TalentNode("shr_stormforce", "Storm Power", "Thunderstorm deals +10% more per rank", 5, 2, 0, "shr_judgeforce", null, "StaffLightning"),
                                new TalentNode("shr_stormwide", "Wide Storm", "Thunderstorm radius +1 m per rank", 3, 2, 1, null, null, "Thunderstone"),
                                new TalentNode("shr_notable", "Storm Herald", "+10% lightning and Thunderstorm lasts +2 s", 1, 3, 0, "shr_stormforce", NotableColor, "StaffLightning"),
                                new TalentNode("shr_focus", "Charged Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("shr_stormlong", "Lasting Storm", "Thunderstorm lasts +2 s per rank", 3, 4, 0, null, null, "Thunderstone"),
                                new TalentNode("shr_stormfocus", "Storm Focus", "Thunderstorm cooldown -3 s per rank", 3, 4, 1, null, null, "Flint"),
                                new TalentNode("shr_aegisforce", "Host's Aegis", "Aegis of Valhalla lasts +5 s per rank", 3, 5, 0, null, null, "ShieldSilver"),
                                new TalentNode("shr_vigor", "Storm Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("shr_ragforce", "Ragnarök Power", "Ragnarök deals +8% more per rank", 5, 6, 0, null, null, "TrophyDragonQueen"),
                                new TalentNode("shr_ragbolts", "Endless Storm", "Ragnarök calls +1 bolt per rank", 3, 6, 1, null, null, "StaffLightning"),
                                new TalentNode("shr_ragwide", "World Breaker", "Ragnarök radius +2 m", 1, 7, 0, "shr_ragforce", NotableColor, "TrophyDragonQueen"),
                                new TalentNode("shr_ragfocus", "Ragnarök Focus", "Ragnarök cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("shr_capstone", "Avatar of the Tempest", "Your lightning deals +20% and Thunderstorm reaches +3 m", 1, 8, 0, null, CapstoneColor, "Thunderstone"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Spear", Color = "#e0c890",
                    Description = "Odin's chosen: divine spears, thrown and hurled from the sky.", BaseSpellHint = "Spear of the Gods",
                    Tree = new[]
                    {
                        new TalentNode("spr_point", "Sharpened", "+4% pierce damage per rank", 4, 0, 1, null, null, "SpearBronze"),
                        new TalentNode("spr_spearfocus", "Quick Throw", "Spear of the Gods cooldown -1 s per rank", 2, 1, 0, "spr_point", null, "Flint"),
                        new TalentNode("spr_ward", "Battle Ward", "+4 armor per rank", 2, 1, 2, "spr_point", null, "ArmorIronChest"),
                        new TalentNode("spr_focus", "Warrior's Wind", "+5% stamina regeneration per rank", 2, 2, 0, null, null, "MeadStaminaMedium"),
                        new TalentNode("spr_vigor", "Warrior Vigor", "+5% health regeneration per rank", 2, 2, 2, null, null, "MeadHealthMinor"),
                        new TalentNode("spr_notable", "Spear of Odin", "+10% pierce and Spear of the Gods pierces an extra foe", 1, 3, 1, "spr_spearfocus", NotableColor, "SpearChitin"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // spm_point has 4 in the fourth argument, while most row-0 calling
                            // nodes use 5. That slot is plain per-node data. ExpandForLevel70 puts
                            // 5 there for the omen and mythic nodes it adds and 6 for the two
                            // ascendant nodes.
                            Name = "Spearmaster", Role = "Ranged Pierce",
                            Description = "The spear-thrower: Spear of the Gods, Spear Volley, Sky Dive, Battle Blessing and Skyfall Spears.",
                            CapstoneId = "spm_capstone",
                            Tree = new[]
                            {
                                new TalentNode("spm_point", "Spearmaster", "+3% pierce damage per rank", 4, 0, 0, null, null, "SpearBronze"),
                                new TalentNode("spm_ward", "Battle Ward", "+4 armor per rank", 5, 0, 1, null, null, "ArmorIronChest"),
                                new TalentNode("spm_spearforce", "Heavy Point", "Spear of the Gods deals +10% more per rank", 4, 1, 0, "spm_point", null, "SpearChitin"),
                                new TalentNode("spm_spearfocus", "Quick Throw", "Spear of the Gods cooldown -1 s per rank", 3, 1, 1, null, null, "Flint"),
                                new TalentNode("spm_volleyforce", "Volley Master", "Spear Volley deals +10% more per rank", 5, 2, 0, "spm_spearforce", null, "SpearChitin"),
                                new TalentNode("spm_volleycount", "Wide Volley", "Spear Volley throws +1 spear per rank", 3, 2, 1, null, null, "SpearBronze"),
                                new TalentNode("spm_notable", "Master of Spears", "+10% pierce and Spear Volley throws +2 spears", 1, 3, 0, "spm_volleyforce", NotableColor, "SpearChitin"),
                                new TalentNode("spm_focus", "Warrior's Wind", "+5% stamina regeneration per rank", 4, 3, 1, null, null, "MeadStaminaMedium"),
                                new TalentNode("spm_diveforce", "Diving Spear", "Sky Dive deals +10% more per rank", 4, 4, 0, null, null, "Feathers"),
                                new TalentNode("spm_divefar", "Long Dive", "Sky Dive reaches +2 m per rank", 3, 4, 1, null, null, "Feathers"),
                                new TalentNode("spm_blessforce", "War Blessing", "Battle Blessing grants +5% more attack per rank", 3, 5, 0, null, null, "MeadStaminaMedium"),
                                new TalentNode("spm_vigor", "Warrior Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("spm_skyforce", "Skyfall Power", "Skyfall Spears deals +8% more per rank", 4, 6, 0, null, null, "SpearChitin"),
                                new TalentNode("spm_skycount", "Spear Rain", "Skyfall Spears drops +2 spears per rank", 3, 6, 1, null, null, "SpearBronze"),
                                new TalentNode("spm_skywide", "Wide Skyfall", "Skyfall Spears covers +1 m per rank", 3, 7, 0, null, null, "Feathers"),
                                new TalentNode("spm_skyfocus", "Skyfall Focus", "Skyfall Spears cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("spm_capstone", "Avatar of the Spear", "Your pierce deals +20% and Spear Volley throws +2 spears", 1, 8, 0, null, CapstoneColor, "SpearChitin"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Valkyrie Knight", Role = "Dive Bruiser",
                            Description = "The sky-warrior: Spear of the Gods, Sky Dive, Battle Blessing, Judgement and Ragnarök.",
                            CapstoneId = "vk_capstone",
                            Tree = new[]
                            {
                                new TalentNode("vk_point", "Valkyrie Knight", "+3% pierce damage per rank", 4, 0, 0, null, null, "SpearBronze"),
                                new TalentNode("vk_ward", "Battle Ward", "+5 armor per rank", 5, 0, 1, null, null, "ArmorIronChest"),
                                new TalentNode("vk_diveforce", "Crashing Dive", "Sky Dive deals +10% more per rank", 4, 1, 0, "vk_point", null, "Feathers"),
                                new TalentNode("vk_divefar", "Long Dive", "Sky Dive reaches +2 m per rank", 3, 1, 1, null, null, "Feathers"),
                                new TalentNode("vk_might", "Battle Might", "+3% pierce damage per rank", 4, 2, 0, "vk_diveforce", null, "SpearChitin"),
                                new TalentNode("vk_blessforce", "War Blessing", "Battle Blessing grants +5% more attack per rank", 4, 2, 1, null, null, "MeadStaminaMedium"),
                                new TalentNode("vk_notable", "Chosen Champion", "+10% damage and Sky Dive radius +2 m", 1, 3, 0, "vk_might", NotableColor, "TrophyValkyrie"),
                                new TalentNode("vk_focus", "Warrior's Wind", "+5% stamina regeneration per rank", 4, 3, 1, null, null, "MeadStaminaMedium"),
                                new TalentNode("vk_judgeforce", "Divine Judgement", "Judgement deals +10% more per rank", 5, 4, 0, null, null, "Thunderstone"),
                                new TalentNode("vk_judgewide", "Wide Judgement", "Judgement radius +1 m per rank", 3, 4, 1, null, null, "StaffLightning"),
                                new TalentNode("vk_blesslong", "Enduring Blessing", "Battle Blessing lasts +5 s per rank", 3, 5, 0, null, null, "MeadStaminaMedium"),
                                new TalentNode("vk_vigor", "Warrior Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("vk_ragforce", "Ragnarök Power", "Ragnarök deals +8% more per rank", 5, 6, 0, null, null, "TrophyDragonQueen"),
                                new TalentNode("vk_ragfocus", "Ragnarök Focus", "Ragnarök cooldown -5 s per rank", 3, 6, 1, null, null, "Flint"),
                                new TalentNode("vk_ragstun", "World Ender", "Ragnarök knocks foes down", 1, 7, 0, "vk_ragforce", NotableColor, "TrophyDragonQueen"),
                                new TalentNode("vk_ward2", "Ironward", "+5 armor per rank", 3, 7, 1, null, null, "ArmorIronChest"),
                                new TalentNode("vk_capstone", "Avatar of Valhalla", "Your damage deals +20% and Sky Dive also blesses you", 1, 8, 0, null, CapstoneColor, "TrophyValkyrie"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Valhalla", Color = "#e6dca0",
                    Description = "The hall of the slain: blessings, shields and fallen spirits.", BaseSpellHint = "Valkyrie's Blessing",
                    Tree = new[]
                    {
                        new TalentNode("val_grace", "Valkyrie's Grace", "+5% buff duration per rank", 4, 0, 1, null, null, "TrophyValkyrie"),
                        new TalentNode("val_reach", "Far Blessing", "Buff radius +1 m per rank", 2, 1, 0, "val_grace", null, "Feathers"),
                        new TalentNode("val_ward", "Host's Ward", "+4 armor per rank", 2, 1, 2, "val_grace", null, "ShieldSilver"),
                        new TalentNode("val_focus", "Divine Mind", "+5% eitr regeneration per rank", 2, 2, 0, null, null, "Eitr"),
                        new TalentNode("val_vigor", "Host's Vigor", "+5% health regeneration per rank", 2, 2, 2, null, null, "MeadHealthMinor"),
                        new TalentNode("val_notable", "Chooser of the Slain", "Your blessings are 15% stronger and last longer", 1, 3, 1, "val_reach", NotableColor, "TrophyValkyrie"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Valhalla is Einherjar branch 2 and Valkyrie its calling 0, keyed
                            // "calling.Einherjar.2.0". vlk_honorcap here and her_fallencap in the
                            // sibling calling both list a spirit-limit bonus. A player holds only
                            // one calling at a time, because SetSubSpec refuses a second pick
                            // until ClearChoices erases the first.
                            Name = "Valkyrie", Role = "Group Support",
                            Description = "The battle-maiden: Valkyrie's Blessing, Aegis of the Host, Honor Guard, Valhalla's Grace and Ragnarök.",
                            CapstoneId = "vlk_capstone",
                            Tree = new[]
                            {
                                new TalentNode("vlk_grace", "Battle-Maiden", "+3% buff duration per rank", 5, 0, 0, null, null, "TrophyValkyrie"),
                                new TalentNode("vlk_ward", "Host's Plate", "+4 armor per rank", 5, 0, 1, null, null, "ShieldSilver"),
                                new TalentNode("vlk_reach", "Winged Voice", "Buff radius +1 m per rank", 3, 1, 0, "vlk_grace", null, "Feathers"),
                                new TalentNode("vlk_blessforce", "Inspiring Host", "Valkyrie's Blessing grants +2% attack per rank", 4, 1, 1, null, null, "TrophyValkyrie"),
                                new TalentNode("vlk_aegisforce", "Host's Aegis", "Aegis of the Host lasts +5 s per rank", 3, 2, 0, "vlk_reach", null, "ShieldSilver"),
                                new TalentNode("vlk_aegisward", "Shielding", "Aegis grants +6 armor per rank", 4, 2, 1, null, null, "ShieldSilver"),
                                new TalentNode("vlk_notable", "Shieldmaiden", "+10% buff strength and buffs last +5 s", 1, 3, 0, "vlk_aegisforce", NotableColor, "TrophyValkyrie"),
                                new TalentNode("vlk_focus", "Divine Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("vlk_honorforce", "Honored Dead", "Honor Guard spirits are +10% stronger per rank", 4, 4, 0, null, null, "TrophyWraith"),
                                new TalentNode("vlk_honorcap", "Great Host", "+1 max spirit per rank", 2, 4, 1, null, null, "TrophyWraith"),
                                new TalentNode("vlk_graceforce", "Grace of Valhalla", "Valhalla's Grace heals +8% more per rank", 5, 5, 0, null, null, "MeadHealthMedium"),
                                new TalentNode("vlk_vigor", "Host's Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("vlk_gracelong", "Lasting Grace", "Valhalla's Grace regen lasts +3 s per rank", 3, 6, 0, null, null, "Honey"),
                                new TalentNode("vlk_gracewide", "Wide Grace", "Valhalla's Grace radius +1 m per rank", 3, 6, 1, null, null, "Feathers"),
                                new TalentNode("vlk_ragforce", "Ragnarök Power", "Ragnarök deals +8% more per rank", 4, 7, 0, null, null, "TrophyDragonQueen"),
                                new TalentNode("vlk_ragfocus", "Ragnarök Focus", "Ragnarök cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("vlk_capstone", "Avatar of Valhalla", "Your blessings are +20% stronger and reach +3 m", 1, 8, 0, null, CapstoneColor, "TrophyValkyrie"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Herald of the Slain", Role = "Spirit Summoner",
                            Description = "The death-caller: Valkyrie's Blessing, Call the Fallen, Soul Spear, Wail of the Fallen and Legion of Valhalla.",
                            CapstoneId = "her_capstone",
                            Tree = new[]
                            {
                                new TalentNode("her_soul", "Soulcaller", "+3% spirit damage per rank", 5, 0, 0, null, null, "TrophyWraith"),
                                new TalentNode("her_ward", "Grave Plate", "+4 armor per rank", 5, 0, 1, null, null, "ShieldSilver"),
                                new TalentNode("her_fallenforce", "Honored Fallen", "Call the Fallen spirits are +10% stronger per rank", 4, 1, 0, "her_soul", null, "TrophyWraith"),
                                new TalentNode("her_fallencap", "Endless Host", "+1 max spirit per rank", 2, 1, 1, null, null, "TrophyWraith"),
                                new TalentNode("her_spearforce", "Soul Spear Power", "Soul Spear deals +10% more per rank", 5, 2, 0, "her_fallenforce", null, "SpearChitin"),
                                new TalentNode("her_spearfocus", "Quick Soul", "Soul Spear cooldown -1 s per rank", 3, 2, 1, null, null, "Flint"),
                                new TalentNode("her_notable", "Herald of Death", "+10% spirit and Soul Spear pierces through foes", 1, 3, 0, "her_spearforce", NotableColor, "TrophyWraith"),
                                new TalentNode("her_focus", "Divine Mind", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("her_wailforce", "Wailing Dead", "Wail of the Fallen deals +10% more per rank", 5, 4, 0, null, null, "TrophyWraith"),
                                new TalentNode("her_wailwide", "Echoing Wail", "Wail of the Fallen radius +1 m per rank", 3, 4, 1, null, null, "TrophyDraugr"),
                                new TalentNode("her_wailfocus", "Wail Focus", "Wail of the Fallen cooldown -2 s per rank", 3, 5, 0, null, null, "Flint"),
                                new TalentNode("her_vigor", "Grave Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("her_legionforce", "Legion Power", "Legion of Valhalla spirits deal +8% more per rank", 5, 6, 0, null, null, "TrophyDraugrElite"),
                                new TalentNode("her_legioncount", "Great Legion", "Legion of Valhalla calls +1 spirit per rank", 3, 6, 1, null, null, "TrophyWraith"),
                                new TalentNode("her_legionlong", "Enduring Legion", "Legion of Valhalla lasts +15 s per rank", 2, 7, 0, null, null, "Feathers"),
                                new TalentNode("her_legionfocus", "Legion Focus", "Legion of Valhalla cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("her_capstone", "Avatar of the Slain", "Your spirit deals +20% and +1 max spirit", 1, 8, 0, null, CapstoneColor, "TrophyWraith"),
                            },
                        },
                    },
                },
            },
            [PlayerClass.Guardian] = new[]
            {
                new BranchDef
                {
                    // Guardian's first branch, index 0. SetBranch accepts it only while the player
                    // has no valid stored branch. The tray's notable gb_notable is gated by the
                    // left-hand row-1 node gb_bashfocus.
                    Name = "Bulwark", Color = "#8fb8e0",
                    Description = "The living shield: taunts, walls and unbreakable armor.", BaseSpellHint = "Shield Bash",
                    Tree = new[]
                    {
                        new TalentNode("gb_guard", "Guardian", "+4 armor per rank", 4, 0, 1, null, null, "ShieldBanded"),
                        new TalentNode("gb_bashfocus", "Quick Bash", "Shield Bash cooldown -1 s per rank", 2, 1, 0, "gb_guard", null, "Flint"),
                        new TalentNode("gb_bashforce", "Heavy Bash", "Shield Bash deals +10% more per rank", 2, 1, 2, "gb_guard", null, "ShieldBanded"),
                        new TalentNode("gb_vigor", "Stalwart", "+5% health regeneration per rank", 2, 2, 0, null, null, "MeadHealthMinor"),
                        new TalentNode("gb_stamina", "Endurance", "+5% stamina regeneration per rank", 2, 2, 2, null, null, "MeadStaminaMedium"),
                        new TalentNode("gb_notable", "Ironclad", "+10 armor and Shield Bash taunts a wider area", 1, 3, 1, "gb_bashfocus", NotableColor, "ShieldIronTower"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // This calling shares the display name "Warden" with the Druid branch
                            // of the same name. Label returns only Name, so the two read the same
                            // in headers. Their LocKeys ("calling.Guardian.0.0" and
                            // "branch.Druid.1") and ids (wrd_ versus wd_) stay distinct.
                            Name = "Warden", Role = "Party Protection",
                            Description = "The shield of the fellowship: Shield Bash, Challenge, Shield Wall, Living Fortress and Gjallarhorn.",
                            CapstoneId = "wrd_capstone",
                            Tree = new[]
                            {
                                new TalentNode("wrd_guard", "Warden", "+4 armor per rank", 5, 0, 0, null, null, "ShieldBanded"),
                                new TalentNode("wrd_vigor", "Stalwart", "+5% health regeneration per rank", 5, 0, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("wrd_challforce", "Defiance", "Challenge grants +3 armor per rank", 4, 1, 0, "wrd_guard", null, "ShieldWood"),
                                new TalentNode("wrd_challwide", "Wide Challenge", "Challenge radius +1 m per rank", 3, 1, 1, null, null, "ShieldWood"),
                                new TalentNode("wrd_wallforce", "Shield Wall Power", "Shield Wall grants allies +4 armor per rank", 5, 2, 0, "wrd_challforce", null, "ShieldIronTower"),
                                new TalentNode("wrd_walllong", "Lasting Wall", "Shield Wall lasts +3 s per rank", 3, 2, 1, null, null, "ShieldIronTower"),
                                new TalentNode("wrd_notable", "Bulwark of the Host", "+10 armor and Shield Wall reaches +2 m", 1, 3, 0, "wrd_wallforce", NotableColor, "ShieldIronTower"),
                                new TalentNode("wrd_stamina", "Endurance", "+5% stamina regeneration per rank", 4, 3, 1, null, null, "MeadStaminaMedium"),
                                new TalentNode("wrd_fortforce", "Living Fortress Power", "Living Fortress grants +6 armor per rank", 4, 4, 0, null, null, "ShieldSerpentscale"),
                                new TalentNode("wrd_fortlong", "Enduring Fortress", "Living Fortress lasts +5 s per rank", 3, 4, 1, null, null, "ShieldSerpentscale"),
                                new TalentNode("wrd_reach", "Rallying Cry", "Party buffs reach +1 m per rank", 3, 5, 0, null, null, "TankardOdin"),
                                new TalentNode("wrd_vigor2", "Ironheart", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("wrd_hornforce", "Gjallarhorn Power", "Gjallarhorn deals +8% more per rank", 5, 6, 0, null, null, "TankardOdin"),
                                new TalentNode("wrd_hornwide", "Wide Horn", "Gjallarhorn radius +1 m per rank", 3, 6, 1, null, null, "TankardOdin"),
                                new TalentNode("wrd_hornstun", "Deafening Horn", "Gjallarhorn knocks foes down", 1, 7, 0, "wrd_hornforce", NotableColor, "TankardOdin"),
                                new TalentNode("wrd_hornfocus", "Horn Focus", "Gjallarhorn cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("wrd_capstone", "Avatar of the Wall", "+15 armor and your party shields are +20% stronger", 1, 8, 0, null, CapstoneColor, "ShieldIronTower"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Sentinel", Role = "Immovable Self-Tank",
                            Description = "The immovable wall: Shield Bash, Iron Bulwark, Challenge, Thornplate and Gjallarhorn.",
                            CapstoneId = "snt_capstone",
                            Tree = new[]
                            {
                                new TalentNode("snt_guard", "Sentinel", "+5 armor per rank", 4, 0, 0, null, null, "ShieldBanded"),
                                new TalentNode("snt_vigor", "Stoneskin", "+5% health regeneration per rank", 5, 0, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("snt_bulwarkforce", "Iron Will", "Iron Bulwark grants +8 armor per rank", 4, 1, 0, "snt_guard", null, "ArmorPaddedCuirass"),
                                new TalentNode("snt_bulwarklong", "Lasting Bulwark", "Iron Bulwark lasts +5 s per rank", 3, 1, 1, null, null, "ArmorPaddedCuirass"),
                                new TalentNode("snt_reflect", "Spiked Shield", "Reflect damage to melee attackers per rank", 4, 2, 0, "snt_bulwarkforce", null, "ShieldSerpentscale"),
                                new TalentNode("snt_challforce", "Defiance", "Challenge grants +3 armor per rank", 3, 2, 1, null, null, "ShieldWood"),
                                new TalentNode("snt_notable", "Immovable", "+15 armor and you cannot be staggered", 1, 3, 0, "snt_reflect", NotableColor, "ShieldIronTower"),
                                new TalentNode("snt_stamina", "Endurance", "+5% stamina regeneration per rank", 4, 3, 1, null, null, "MeadStaminaMedium"),
                                new TalentNode("snt_thornforce", "Thornplate Power", "Thornplate reflects +10% more per rank", 5, 4, 0, null, null, "ShieldSerpentscale"),
                                new TalentNode("snt_thornlong", "Lasting Thorns", "Thornplate lasts +5 s per rank", 3, 4, 1, null, null, "ShieldSerpentscale"),
                                new TalentNode("snt_vigor2", "Rockheart", "+5% health regeneration per rank", 5, 5, 0, null, null, "MeadHealthMinor"),
                                new TalentNode("snt_bashforce", "Shield Master", "Shield Bash deals +10% more per rank", 3, 5, 1, null, null, "ShieldBanded"),
                                new TalentNode("snt_hornforce", "Gjallarhorn Power", "Gjallarhorn deals +8% more per rank", 5, 6, 0, null, null, "TankardOdin"),
                                new TalentNode("snt_hornfocus", "Horn Focus", "Gjallarhorn cooldown -5 s per rank", 3, 6, 1, null, null, "Flint"),
                                new TalentNode("snt_bulwarkfocus", "Bulwark Focus", "Iron Bulwark cooldown -5 s per rank", 3, 7, 0, null, null, "Flint"),
                                new TalentNode("snt_ward2", "Adamant", "+5 armor per rank", 3, 7, 1, null, null, "ArmorIronChest"),
                                new TalentNode("snt_capstone", "Avatar of Stone", "+20 armor and reflect a portion of all damage taken", 1, 8, 0, null, CapstoneColor, "ShieldIronTower"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Vanguard", Color = "#e0a060",
                    Description = "The spearhead of the warband: shield and mace, in the enemy's face.", BaseSpellHint = "Skull Crusher",
                    Tree = new[]
                    {
                        new TalentNode("van_might", "Vanguard", "+4% blunt damage per rank", 4, 0, 1, null, null, "MaceBronze"),
                        new TalentNode("van_crushfocus", "Quick Crush", "Skull Crusher cooldown -1 s per rank", 2, 1, 0, "van_might", null, "Flint"),
                        new TalentNode("van_ward", "War Plate", "+4 armor per rank", 2, 1, 2, "van_might", null, "ArmorIronChest"),
                        new TalentNode("van_vigor", "Battle Vigor", "+5% health regeneration per rank", 2, 2, 0, null, null, "MeadHealthMinor"),
                        new TalentNode("van_stamina", "War Stamina", "+5% stamina regeneration per rank", 2, 2, 2, null, null, "MeadStaminaMedium"),
                        new TalentNode("van_notable", "Warbreaker", "+10% blunt and Skull Crusher heals you per foe hit", 1, 3, 1, "van_crushfocus", NotableColor, "MaceIron"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // The prefix "cru" from "cru_capstone" yields ids such as
                            // cru_asc_efficiency. cru_earthstun at row 7 is gated by
                            // cru_earthforce directly above it, and cru_notable by cru_slamforce,
                            // which chains back through cru_crushforce to cru_might.
                            Name = "Crusher", Role = "Area Blunt",
                            Description = "The earthbreaker: Skull Crusher, Ground Slam, Assault Leap, Shield Storm and Earthbreaker.",
                            CapstoneId = "cru_capstone",
                            Tree = new[]
                            {
                                new TalentNode("cru_might", "Crusher", "+3% blunt damage per rank", 4, 0, 0, null, null, "MaceBronze"),
                                new TalentNode("cru_ward", "War Plate", "+4 armor per rank", 5, 0, 1, null, null, "ArmorIronChest"),
                                new TalentNode("cru_crushforce", "Skullbreaker", "Skull Crusher deals +10% more per rank", 4, 1, 0, "cru_might", null, "MaceIron"),
                                new TalentNode("cru_crushheal", "Bloodthirst", "Skull Crusher heals you per foe hit per rank", 3, 1, 1, null, null, "Bloodbag"),
                                new TalentNode("cru_slamforce", "Ground Slam Power", "Ground Slam deals +10% more per rank", 5, 2, 0, "cru_crushforce", null, "SledgeIron"),
                                new TalentNode("cru_slamwide", "Wide Slam", "Ground Slam radius +1 m per rank", 3, 2, 1, null, null, "SledgeIron"),
                                new TalentNode("cru_notable", "Earthshaker", "+10% blunt and Ground Slam radius +2 m", 1, 3, 0, "cru_slamforce", NotableColor, "SledgeDemolisher"),
                                new TalentNode("cru_stamina", "War Stamina", "+5% stamina regeneration per rank", 4, 3, 1, null, null, "MeadStaminaMedium"),
                                new TalentNode("cru_leapforce", "Assault Power", "Assault Leap deals +10% more per rank", 4, 4, 0, null, null, "ShieldBronzeBuckler"),
                                new TalentNode("cru_leapfar", "Long Leap", "Assault Leap reaches +2 m per rank", 3, 4, 1, null, null, "Feathers"),
                                new TalentNode("cru_stormforce", "Shield Storm Power", "Shield Storm deals +10% more per rank", 4, 5, 0, null, null, "ShieldIronSquare"),
                                new TalentNode("cru_vigor", "Battle Vigor", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("cru_earthforce", "Earthbreaker Power", "Earthbreaker deals +8% more per rank", 5, 6, 0, null, null, "SledgeDemolisher"),
                                new TalentNode("cru_earthwide", "Wide Earthbreaker", "Earthbreaker radius +1 m per rank", 3, 6, 1, null, null, "SledgeIron"),
                                new TalentNode("cru_earthstun", "Fissure", "Earthbreaker knocks foes down", 1, 7, 0, "cru_earthforce", NotableColor, "SledgeDemolisher"),
                                new TalentNode("cru_earthfocus", "Earthbreaker Focus", "Earthbreaker cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("cru_capstone", "Avatar of the Crush", "Your blunt deals +20% and Ground Slam strikes twice", 1, 8, 0, null, CapstoneColor, "SledgeDemolisher"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Warbringer", Role = "Frenzy Melee",
                            Description = "The frenzied vanguard: Skull Crusher, Assault Leap, Battle Frenzy, Shattering Shout and Horn of War.",
                            CapstoneId = "wbr_capstone",
                            Tree = new[]
                            {
                                new TalentNode("wbr_might", "Warbringer", "+3% blunt damage per rank", 5, 0, 0, null, null, "MaceBronze"),
                                new TalentNode("wbr_ward", "War Plate", "+4 armor per rank", 5, 0, 1, null, null, "ArmorIronChest"),
                                new TalentNode("wbr_leapforce", "Assault Power", "Assault Leap deals +10% more per rank", 4, 1, 0, "wbr_might", null, "ShieldBronzeBuckler"),
                                new TalentNode("wbr_leapfar", "Long Leap", "Assault Leap reaches +2 m per rank", 3, 1, 1, null, null, "Feathers"),
                                new TalentNode("wbr_frenzyforce", "Frenzy", "Battle Frenzy grants +5% more attack per rank", 5, 2, 0, "wbr_leapforce", null, "TrophyFenring"),
                                new TalentNode("wbr_frenzylong", "Endless Frenzy", "Battle Frenzy lasts +5 s per rank", 3, 2, 1, null, null, "TrophyFenring"),
                                new TalentNode("wbr_notable", "Berserker Guard", "+10% blunt and Battle Frenzy also grants lifesteal", 1, 3, 0, "wbr_frenzyforce", NotableColor, "TrophyFenring"),
                                new TalentNode("wbr_vigor", "Battle Vigor", "+5% health regeneration per rank", 4, 3, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("wbr_shoutforce", "Shattering Power", "Shattering Shout deals +10% more per rank", 5, 4, 0, null, null, "Club"),
                                new TalentNode("wbr_shoutwide", "Wide Shout", "Shattering Shout radius +1 m per rank", 3, 4, 1, null, null, "Club"),
                                new TalentNode("wbr_crushheal", "Bloodthirst", "Skull Crusher heals you per foe hit per rank", 3, 5, 0, null, null, "Bloodbag"),
                                new TalentNode("wbr_stamina", "War Stamina", "+5% stamina regeneration per rank", 5, 5, 1, null, null, "MeadStaminaMedium"),
                                new TalentNode("wbr_hornforce", "Horn of War Power", "Horn of War deals +8% more per rank", 5, 6, 0, null, null, "TankardOdin"),
                                new TalentNode("wbr_hornwide", "Wide Horn", "Horn of War radius +1 m per rank", 3, 6, 1, null, null, "TankardOdin"),
                                new TalentNode("wbr_hornstun", "Warbreaker", "Horn of War knocks foes down", 1, 7, 0, "wbr_hornforce", NotableColor, "TankardOdin"),
                                new TalentNode("wbr_hornfocus", "Horn Focus", "Horn of War cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("wbr_capstone", "Avatar of War", "Your blunt deals +20% and Battle Frenzy lasts +10 s", 1, 8, 0, null, CapstoneColor, "TrophyFenring"),
                            },
                        },
                    },
                },
                new BranchDef
                {
                    Name = "Paladin", Color = "#f0e0a0",
                    Description = "The blessed shield: holy auras, mending light and divine wards.", BaseSpellHint = "Blessing of Light",
                    Tree = new[]
                    {
                        new TalentNode("pal_faith", "Faith", "+4% healing done per rank", 4, 0, 1, null, null, "TrophyValkyrie"),
                        new TalentNode("pal_reach", "Holy Reach", "Aura radius +1 m per rank", 2, 1, 0, "pal_faith", null, "Feathers"),
                        new TalentNode("pal_ward", "Blessed Plate", "+4 armor per rank", 2, 1, 2, "pal_faith", null, "ShieldSilver"),
                        new TalentNode("pal_focus", "Devotion", "+5% eitr regeneration per rank", 2, 2, 0, null, null, "Eitr"),
                        new TalentNode("pal_vigor", "Sanctity", "+5% health regeneration per rank", 2, 2, 2, null, null, "MeadHealthMinor"),
                        new TalentNode("pal_notable", "Chosen of the Light", "Your blessings are 15% stronger and mend the wounded", 1, 3, 1, "pal_reach", NotableColor, "TrophyValkyrie"),
                    },
                    Subs = new[]
                    {
                        new SubSpecDef
                        {
                            // Templar is calling 0 of Paladin, Guardian branch 2. tmp_notable is
                            // gated by tmp_consforce, which chains back through tmp_blessforce to
                            // tmp_faith. Every column-1 node in this tree has a null gate.
                            Name = "Templar", Role = "Holy Protection",
                            Description = "The blessed shield: Blessing of Light, Consecration, Lay on Hands, Divine Shield and Beacon of Light.",
                            CapstoneId = "tmp_capstone",
                            Tree = new[]
                            {
                                new TalentNode("tmp_faith", "Devout", "+3% healing done per rank", 4, 0, 0, null, null, "TrophyValkyrie"),
                                new TalentNode("tmp_ward", "Blessed Plate", "+5 armor per rank", 5, 0, 1, null, null, "ShieldSilver"),
                                new TalentNode("tmp_blessforce", "Inspiring Light", "Blessing of Light grants +2% attack per rank", 4, 1, 0, "tmp_faith", null, "TrophyValkyrie"),
                                new TalentNode("tmp_reach", "Wide Blessing", "Aura radius +1 m per rank", 3, 1, 1, null, null, "Feathers"),
                                new TalentNode("tmp_consforce", "Holy Ground", "Consecration heals +10% more per rank", 4, 2, 0, "tmp_blessforce", null, "Honey"),
                                new TalentNode("tmp_conslong", "Lasting Ground", "Consecration lasts +2 s per rank", 3, 2, 1, null, null, "Honey"),
                                new TalentNode("tmp_notable", "Templar", "+10% healing and Consecration radius +2 m", 1, 3, 0, "tmp_consforce", NotableColor, "TrophyValkyrie"),
                                new TalentNode("tmp_focus", "Devotion", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("tmp_handforce", "Mending Hands", "Lay on Hands heals +10% more per rank", 5, 4, 0, null, null, "MeadHealthMedium"),
                                new TalentNode("tmp_handfocus", "Quick Hands", "Lay on Hands cooldown -1 s per rank", 3, 4, 1, null, null, "Flint"),
                                new TalentNode("tmp_shieldforce", "Divine Ward", "Divine Shield grants +6 armor per rank", 4, 5, 0, null, null, "ShieldSilver"),
                                new TalentNode("tmp_vigor", "Sanctity", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("tmp_shieldlong", "Lasting Shield", "Divine Shield lasts +5 s per rank", 3, 6, 0, null, null, "ShieldSilver"),
                                new TalentNode("tmp_beaconforce", "Radiant Beacon", "Beacon of Light heals +10% more per rank", 4, 6, 1, null, null, "MeadHealthMedium"),
                                new TalentNode("tmp_beaconlong", "Enduring Beacon", "Beacon of Light regen lasts +3 s per rank", 3, 7, 0, null, null, "Honey"),
                                new TalentNode("tmp_beaconfocus", "Beacon Focus", "Beacon of Light cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("tmp_capstone", "Avatar of Light", "Your heals are +20% stronger and Blessing of Light also mends allies", 1, 8, 0, null, CapstoneColor, "TrophyValkyrie"),
                            },
                        },
                        new SubSpecDef
                        {
                            Name = "Lightbringer", Role = "Holy Damage",
                            Description = "The wrath of the light: Blessing of Light, Smite, Holy Nova, Consecration and Wrath of Light.",
                            CapstoneId = "lbr_capstone",
                            Tree = new[]
                            {
                                new TalentNode("lbr_light", "Lightbringer", "+3% spirit damage per rank", 5, 0, 0, null, null, "TrophyValkyrie"),
                                new TalentNode("lbr_ward", "Blessed Plate", "+4 armor per rank", 5, 0, 1, null, null, "ShieldSilver"),
                                new TalentNode("lbr_smiteforce", "Smite Power", "Smite deals +10% more per rank", 4, 1, 0, "lbr_light", null, "StaffLightning"),
                                new TalentNode("lbr_smitefocus", "Quick Smite", "Smite cooldown -1 s per rank", 3, 1, 1, null, null, "Flint"),
                                new TalentNode("lbr_novaforce", "Holy Nova Power", "Holy Nova deals +10% more per rank", 5, 2, 0, "lbr_smiteforce", null, "TrophyValkyrie"),
                                new TalentNode("lbr_novawide", "Wide Nova", "Holy Nova radius +1 m per rank", 3, 2, 1, null, null, "TrophyValkyrie"),
                                new TalentNode("lbr_notable", "Radiant", "+10% spirit and Smite pierces through foes", 1, 3, 0, "lbr_novaforce", NotableColor, "TrophyValkyrie"),
                                new TalentNode("lbr_focus", "Devotion", "+5% eitr regeneration per rank", 4, 3, 1, null, null, "Eitr"),
                                new TalentNode("lbr_consforce", "Searing Ground", "Consecration deals +10% more per rank", 5, 4, 0, null, null, "StaffLightning"),
                                new TalentNode("lbr_conswide", "Wide Ground", "Consecration radius +1 m per rank", 3, 4, 1, null, null, "TrophyValkyrie"),
                                new TalentNode("lbr_conslong", "Lasting Ground", "Consecration lasts +2 s per rank", 3, 5, 0, null, null, "TrophyValkyrie"),
                                new TalentNode("lbr_vigor", "Sanctity", "+5% health regeneration per rank", 5, 5, 1, null, null, "MeadHealthMinor"),
                                new TalentNode("lbr_wrathforce", "Wrath Power", "Wrath of Light deals +8% more per rank", 5, 6, 0, null, null, "TrophyDragonQueen"),
                                new TalentNode("lbr_wrathwide", "Wide Wrath", "Wrath of Light radius +2 m per rank", 3, 6, 1, null, null, "TrophyValkyrie"),
                                new TalentNode("lbr_wrathheal", "Radiant Wrath", "Wrath of Light heals you for each foe struck", 1, 7, 0, "lbr_wrathforce", NotableColor, "MeadHealthMedium"),
                                new TalentNode("lbr_wrathfocus", "Wrath Focus", "Wrath of Light cooldown -5 s per rank", 3, 7, 1, null, null, "Flint"),
                                new TalentNode("lbr_capstone", "Avatar of Wrath", "Your spirit deals +20% and Holy Nova strikes twice", 1, 8, 0, null, CapstoneColor, "TrophyValkyrie"),
                            },
                        },
                    },
                },
            },
            [PlayerClass.Ranger] = RangerBranchDefinitions(),
        };

        // class -> every branch/calling node id it owns, filled lazily by ValidIds
        private static readonly Dictionary<PlayerClass, HashSet<string>> IdCache = new Dictionary<PlayerClass, HashSet<string>>();

        /// <summary>
        /// Runs once, before the first use of any static member and after the field initializers
        /// have built Defs, including the RangerBranchDefinitions call. Expanding first means every
        /// calling tree is complete before any method reads it. This matters because ValidIds
        /// caches whatever trees exist on its first call and never rebuilds that cache.
        /// </summary>
        static BranchSystem()
        {
            // Visits every class, branch and calling once, so each calling tree grows by exactly
            // six nodes. A second run would append the same six generated ids again, because
            // ExpandForLevel70 does not check for them.
            foreach (BranchDef[] branches in Defs.Values)
                foreach (BranchDef b in branches)
                    foreach (SubSpecDef s in b.Subs)
                        ExpandForLevel70(s);
            // LocKeys come only from the class name and array positions. They stay stable as long
            // as the order of branches and callings in Defs does not change, regardless of how the
            // trees were expanded.
            AssignLocalizationKeys();
        }

        /// <summary>
        /// Gives each branch and calling a localization key built from the class enum name and its
        /// positions. For example, Mage's second branch (Frost) becomes "branch.Mage.1", and its
        /// first calling (Cryomancer) becomes "calling.Mage.1.0".
        /// </summary>
        private static void AssignLocalizationKeys()
        {
            // Dictionary order does not matter here, because each key includes its own class name
            // and indices.
            foreach (KeyValuePair<PlayerClass, BranchDef[]> entry in Defs)
            {
                // i is the same value SetBranch stores under KeyBranch for this branch, which ties
                // saved choices and text keys to the same position.
                for (int i = 0; i < entry.Value.Length; i++)
                {
                    // BranchDef is mutated in place, so the key lands on the same instance that
                    // Defs and CurrentBranch hand out.
                    BranchDef branch = entry.Value[i];
                    // Concatenating the enum calls its ToString, so the key contains the member
                    // name ("Mage", "Ranger"), not a number.
                    branch.LocKey = "branch." + entry.Key + "." + i;
                    // A branch without callings still keeps its branch key; only the inner calling
                    // loop is skipped.
                    if (branch.Subs == null) continue;
                    // j matches the value SetSubSpec stores under KeySubSpec, so calling 1 of
                    // Frost becomes "calling.Mage.1.1".
                    for (int j = 0; j < branch.Subs.Length; j++)
                        branch.Subs[j].LocKey = "calling." + entry.Key + "." + i + "." + j;
                }
            }
        }

        /// <summary>
        /// Each calling's tree grows past its capstone:
        ///   row 8  OMEN        the level 30 path spell gets stronger / wider
        ///   row 9  MYTHIC      the level 50 path spell gets stronger / longer (gated by the omen nodes)
        ///   row 10 ASCENDANT   both ascendant path spells get stronger / cheaper (gated by the mythic nodes)
        /// The capstone itself moves to row 11.
        /// </summary>
        private static void ExpandForLevel70(SubSpecDef sub)
        {
            // Skips callings with no tree or no capstone id, because both the generated ids and
            // the gates between them come from the capstone id. Such a calling keeps its
            // hand-written nodes unchanged.
            if (sub == null || sub.Tree == null || string.IsNullOrEmpty(sub.CapstoneId)) return;

            // Example: "pyr_capstone" becomes "pyr". Replace removes every occurrence of the
            // suffix; an id without it would be used whole as the prefix, giving ids like
            // "x_omenforce" built from that full string.
            string prefix = sub.CapstoneId.Replace("_capstone", "");

            // Exact, case-sensitive match. If no node matches, cap is null, the row move is
            // skipped, and the six new nodes are still appended below.
            TalentNode cap = sub.Tree.FirstOrDefault(n => n.Id == sub.CapstoneId);
            // Moving to row 11 frees row 8 for the omen pair. The capstone keeps its gate slot
            // unchanged: hand-written capstones stay ungated, and Ranger capstones stay gated by
            // their _execution node at row 7.
            if (cap != null) cap.Row = 11;

            // Six nodes on rows 8 to 10, in columns 0 and 1. The left column chains omenforce,
            // mythicforce and asc_vigor; the right chains omenreach, mythicfocus and
            // asc_efficiency. Each is gated by the node one row below it. The omen pair itself has
            // no gate. The fourth argument is 5 for the omen and mythic nodes and 6 for the
            // ascendant pair.
            var added = new[]
            {
                // the omen row
                new TalentNode(prefix + "_omenforce", "Omen Mastery", "Your level 30 path spell gains +6% power per rank", 5, 8, 0, null, null, "YggdrasilWood"),
                new TalentNode(prefix + "_omenreach", "Widening Omen", "Your level 30 path spell gains +0.5 m radius per rank", 5, 8, 1, null, null, "Crystal"),

                // the mythic nodes, each gated by the omen node below it
                new TalentNode(prefix + "_mythicforce", "Mythic Mastery", "Your level 50 path spell gains +6% power per rank", 5, 9, 0, prefix + "_omenforce", null, "TrophyDragonQueen"),
                new TalentNode(prefix + "_mythicfocus", "Lingering Myth", "Your level 50 path spell gains +0.5 s duration per rank", 5, 9, 1, prefix + "_omenreach", null, "FlametalNew"),

                // the ascendant tray, each gated by the mythic node below it
                new TalentNode(prefix + "_asc_vigor", "Ascendant Vigor", "Both ascendant path spells gain +3% power per rank", 6, 10, 0, prefix + "_mythicforce", null, "MeadHealthMedium"),
                new TalentNode(prefix + "_asc_efficiency", "Divine Reservoir", "Both ascendant path spells cost 3% less stamina per rank", 6, 10, 1, prefix + "_mythicfocus", null, "MeadStaminaMedium"),
            };
            // Replaces the array instead of resizing it, so Tree now points at a new 23-element
            // array when the hand-written tree had 17. The capstone, formerly the last element, is
            // now followed by the six generated nodes. Code that finds the capstone must search by
            // CapstoneId, as HasCapstone does, not take the last entry.
            sub.Tree = sub.Tree.Concat(added).ToArray();
        }

        /// <summary>
        /// True only for classes with an entry in Defs. For any other class, GetBranch always
        /// returns -1 and ValidIds yields an empty set.
        /// </summary>
        public static bool Has(PlayerClass cls)
        {
            // Key presence alone decides; a class mapped to an empty array would still count as
            // having branches here.
            return Defs.ContainsKey(cls);
        }

        /// <summary>
        /// Returns the stored branch index, or -1 when none is stored or the value is unusable.
        /// Callers use -1 to mean "not chosen", and both CurrentBranch and SetBranch depend on that
        /// sentinel.
        /// </summary>
        public static int GetBranch(Player player)
        {
            // A null player or missing custom-data dictionary reads as "no branch" rather than
            // throwing.
            if (player == null || player.m_customData == null) return -1;
            // A missing key is the normal state before the first pick and after ClearChoices.
            if (!player.m_customData.TryGetValue(KeyBranch, out string raw)) return -1;
            // A value that is not an integer, such as an empty or hand-edited string, is treated
            // as no branch.
            if (!int.TryParse(raw, out int v)) return -1;

            // The valid range depends on the player's current class, so a stored index is always
            // judged against that class's branch list.
            PlayerClass cls = ClassSystem.GetClass(player);
            // A class without definitions gets max 0, which makes every stored value out of range.
            int max = Defs.TryGetValue(cls, out BranchDef[] branches) ? branches.Length : 0;
            // Example for a Mage, which has three branches: stored "2" returns 2 (Lightning),
            // while "3" or "-1" returns -1. Out-of-range values read as no branch, and SetBranch
            // may then overwrite them.
            return v < 0 || v >= max ? -1 : v;
        }

        /// <summary>
        /// Returns the stored calling index 0 or 1, or -1. It does not look at the branch, so a
        /// calling index can read as set even when no valid branch is stored; CurrentSub adds that
        /// check.
        /// </summary>
        public static int GetSubSpec(Player player)
        {
            // Same null guard as GetBranch, for the same reason.
            if (player == null || player.m_customData == null) return -1;
            // A missing key means no calling chosen yet, which SetSubSpec requires before it will
            // write one.
            if (!player.m_customData.TryGetValue(KeySubSpec, out string raw)) return -1;
            // Only exactly 0 or 1 passes. Example: "1" gives 1, while "2", "-1" or "x" give -1. A
            // branch with more than two callings could not have its later ones read back through
            // this method.
            return int.TryParse(raw, out int v) && (v == 0 || v == 1) ? v : -1;
        }

        /// <summary>
        /// Resolves the stored branch index to its BranchDef, or null when no valid branch is
        /// stored.
        /// </summary>
        public static BranchDef CurrentBranch(Player player)
        {
            // Evaluated first so that a missing branch short-circuits before the array index
            // below.
            int b = GetBranch(player);
            // Same class lookup that GetBranch used to range-check b, so defs[b] below stays in
            // bounds.
            PlayerClass cls = ClassSystem.GetClass(player);
            // Returns the shared definition instance from Defs, not a copy; changing it would
            // change it for every player of the class.
            return b < 0 || !Defs.TryGetValue(cls, out BranchDef[] defs) ? null : defs[b];
        }

        /// <summary>
        /// Resolves the chosen calling by first resolving the branch, so a calling index saved
        /// without a valid branch yields null.
        /// </summary>
        public static SubSpecDef CurrentSub(Player player)
        {
            // Null here means either no branch or a stored branch index that is invalid for the
            // current class.
            BranchDef b = CurrentBranch(player);
            // Already limited to 0, 1 or -1 by GetSubSpec.
            int s = GetSubSpec(player);
            // The length check also covers a branch with fewer than two callings. Example: branch
            // Frost with stored calling "1" returns Frostwarden.
            return b == null || s < 0 || s >= b.Subs.Length ? null : b.Subs[s];
        }

        /// <summary>
        /// Records the player's permanent branch. Invalid requests return silently, without a
        /// message, and only a successful pick shows the center message and effects.
        /// </summary>
        public static void SetBranch(Player player, int index)
        {
            // Permanence rule: once a valid branch is stored, every later call is ignored. Only
            // ClearChoices, or a stored value that GetBranch rejects, allows a new pick.
            if (player == null || GetBranch(player) >= 0) return;
            // The index is checked against the player's current class, the same way GetBranch
            // reads it back.
            PlayerClass cls = ClassSystem.GetClass(player);
            // Rejects unknown classes, out-of-range indices and branches flagged ComingSoon. All
            // of the branches in Defs leave that flag unset, so none is blocked by it.
            if (!Defs.TryGetValue(cls, out BranchDef[] branches) || index < 0 || index >= branches.Length || branches[index].ComingSoon) return;
            // Stored as a decimal string, the form GetBranch parses back.
            player.m_customData[KeyBranch] = index.ToString();
            // Loc.F takes a key, an English fallback format and the argument. The {0} placeholder
            // is filled with the definition's Name field, not with text looked up through LocKey.
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.branch.embraced", "You embrace the {0}!", branches[index].Name));
            // Both effects are played at the player's position at the moment of choosing; the
            // calling pick in SetSubSpec reuses the same pair.
            Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
            // The sound is the second half of the same effect pair, played at the same position.
            Effects.TryPlayAt(player.transform.position, "sfx_offering");
        }

        /// <summary>
        /// Records the permanent calling within the player's current branch. It needs a valid
        /// branch, no existing calling, an index inside that branch's Subs and, unless the debug
        /// unlock is on, at least character level 10.
        /// </summary>
        public static void SetSubSpec(Player player, int index)
        {
            // Resolved first so that a player without a branch is rejected by the b == null test
            // below.
            BranchDef b = CurrentBranch(player);
            // Every rejection on this line is silent. Only the level gate below tells the player
            // why nothing happened.
            if (player == null || b == null || GetSubSpec(player) >= 0 || index < 0 || index >= b.Subs.Length) return;

            // can't name your calling before you reach it
            if (!Abilities.DebugUnlockAll && ClassSystem.GetLevel(player) < 10)
            {
                // Reached only for an otherwise valid request, so a player at level 9 gets this
                // message and a player at level 10 goes on to the write below.
                player.Message(MessageHud.MessageType.Center, Loc.T("ui.branch.splits10", "Your path splits at level 10"));
                // Nothing is stored, so the same call succeeds once the player reaches level 10.
                return;
            }

            // Decimal string, matching what GetSubSpec accepts.
            player.m_customData[KeySubSpec] = index.ToString();
            // The message uses the calling's Name in the localized format, the same way SetBranch
            // reports the branch.
            player.Message(MessageHud.MessageType.Center, Loc.F("ui.branch.becamecalling", "You are now a {0}!", b.Subs[index].Name));
            // Same effect pair as SetBranch, played at the player's position.
            Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
            // Sound half of the pair.
            Effects.TryPlayAt(player.transform.position, "sfx_offering");
        }

        /// <summary>
        /// Erases both permanent picks. Afterwards GetBranch and GetSubSpec return -1, so SetBranch
        /// and then SetSubSpec accept fresh choices. Only these two keys are removed; this method
        /// does not touch talent ranks.
        /// </summary>
        public static void ClearChoices(Player player)
        {
            // Null player or missing dictionary: nothing to clear.
            if (player == null || player.m_customData == null) return;
            // Removing a key that is absent is harmless, so this works on a player who never
            // chose.
            player.m_customData.Remove(KeyBranch);
            // Cleared together with the branch, because a calling index kept under a new branch
            // would point at a different calling.
            player.m_customData.Remove(KeySubSpec);
        }

        /// <summary>Path name for headers: the calling if chosen, else the branch.</summary>
        public static string Label(Player player)
        {
            // The calling wins when set, so a Mage in Fire who has chosen Pyromancer shows
            // "Pyromancer".
            SubSpecDef s = CurrentSub(player);
            // Returns the raw Name, the same string the definitions hold.
            if (s != null) return s.Name;
            // Falls back to the branch, for example "Fire" before level 10.
            BranchDef b = CurrentBranch(player);
            // Empty string, never null, when neither is chosen, so callers can print it directly.
            return b == null ? string.Empty : b.Name;
        }

        /// <summary>Every branch+calling node id a class owns (for validation).</summary>
        public static HashSet<string> ValidIds(PlayerClass cls)
        {
            // Returns the cached set itself, so every caller shares one instance per class. The
            // first call fixes the contents; the static constructor has already expanded the trees
            // by then.
            if (IdCache.TryGetValue(cls, out HashSet<string> cached)) return cached;
            // A class with no definitions ends up with an empty set, which is cached too.
            var set = new HashSet<string>();
            // Includes every branch of the class, not only the player's, so ranks in an unchosen
            // branch still count as valid ids.
            if (Defs.TryGetValue(cls, out BranchDef[] branches))
                foreach (BranchDef b in branches)
                {
                    // Branch tray ids go into the same set as calling ids, reflecting the shared
                    // namespace; a duplicate id would be absorbed here without notice.
                    foreach (TalentNode n in b.Tree) set.Add(n.Id);
                    // Covers both callings of each branch, including the six generated nodes per
                    // calling, 23 ids for each calling tree shown.
                    foreach (SubSpecDef s in b.Subs)
                        foreach (TalentNode n in s.Tree) set.Add(n.Id);
                }
            // Written after the set is complete, so no partial set is ever cached.
            IdCache[cls] = set;
            // The returned set is the one just cached, not a copy.
            return set;
        }

        /// <summary>Find a def node by id in any of a class's branch/calling trees.</summary>
        public static TalentNode FindDef(PlayerClass cls, string id)
        {
            // An unknown class finds nothing.
            if (!Defs.TryGetValue(cls, out BranchDef[] branches)) return null;
            // Branches are searched in array order. With duplicate ids, the first branch that
            // contains the id wins.
            foreach (BranchDef b in branches)
            {
                // Within a branch, the tray is checked before either calling, then the callings in
                // order. The returned node is the shared definition instance, so changes to it
                // affect every player.
                TalentNode n = b.Tree.FirstOrDefault(x => x.Id == id)
                    ?? b.Subs.SelectMany(s => s.Tree).FirstOrDefault(x => x.Id == id);
                // Stops at the first match instead of scanning the remaining branches.
                if (n != null) return n;
            }
            // Null when the id belongs to no tree of this class, including ids from another
            // class's trees.
            return null;
        }

        /// <summary>True once any of the player's capstones are taken.</summary>
        public static bool HasCapstone(Player player)
        {
            // Checks every calling of every branch of the class, not only the player's current
            // one, so a capstone rank left over after ClearChoices still counts. A stored rank
            // above 0 under a capstone id counts as taken. Callings with an empty CapstoneId are
            // skipped.
            return Defs.TryGetValue(ClassSystem.GetClass(player), out BranchDef[] branches)
                && branches.SelectMany(b => b.Subs).Any(s => !string.IsNullOrEmpty(s.CapstoneId) && TreeV2.StoredRank(player, s.CapstoneId) > 0);
        }

        /// <summary>
        /// Builds Ranger's three branches through shared templates instead of literal tables: each
        /// branch gets a generated six-node tray and two generated callings. Array order fixes the
        /// indices: Marksmanship 0, Skirmishing 1, Wilderness 2.
        /// </summary>
        private static BranchDef[] RangerBranchDefinitions()
        {
            // Branch index 0. Its tray ids all start with "rng_mark", and its callings use the
            // prefixes "de" and "arb", which also name their capstones and generated level-70
            // nodes.
            var archery = new BranchDef
            {
                Name = "Marksmanship", Color = "#d9b35f",
                Description = "Patient ranged execution: precision bows and armor-breaking crossbows.", BaseSpellHint = "Marked Shot",
                Tree = RangerBranchTree("rng_mark", "Steady Hand", "Measured Breath", "Keen Eye", "Predator's Patience", "Unerring Aim", "Master Marksman", "Bow", "ArrowBronze"),
                Subs = new[]
                {
                    RangerCalling("de", "Deadeye", "Precision Bow", "A patient archer who marks one prey and ends the hunt with a single impossible shot.", "Aimed Shot", "Hunter's Mark", "Heartseeker", "One Shot", "BowHuntsman", "ArrowSilver", "TrophySerpent", "BowSpineSnap", "Eye of the Hunt", "Bow damage +20%; shots against distant enemies can critically strike."),
                    RangerCalling("arb", "Arbalist", "Heavy Crossbow", "A siege hunter who cracks armor, holds ground and turns a crossbow into a field ballista.", "Armor Breaker", "Pavise", "Siege Bolt", "Ballista Salvo", "CrossbowArbalest", "ShieldIronTower", "BoltCarapace", "CrossbowRipper", "Walking Ballista", "Crossbow damage +20%; heavy bolts punch through an additional target."),
                },
            };
            // Branch index 1. Tray prefix "rng_skirm"; the callings use the prefixes "pf" and
            // "vm".
            var skirmish = new BranchDef
            {
                Name = "Skirmishing", Color = "#59b8b0",
                Description = "Relentless movement: loose arrows while repositioning and control whole battle lines.", BaseSpellHint = "Evasive Shot",
                Tree = RangerBranchTree("rng_skirm", "Fleet Archer", "Light Quiver", "Loose Formation", "Wind Reader", "Running Shot", "Never Cornered", "BowFineWood", "Feathers"),
                Subs = new[]
                {
                    RangerCalling("pf", "Pathfinder", "Mobile Archery", "A tireless scout who attacks while moving and vanishes down paths only they can see.", "Quickstep", "Rapid Fire", "Windrunner", "Ghost Trail", "Feathers", "BowFineWood", "MeadStaminaMedium", "TrophyHare", "Wayfinder", "Movement abilities cost less stamina and leave no opening for pursuit."),
                    RangerCalling("vm", "Volley Master", "Area Archery", "A battlefield archer who splits shots and blankets chosen ground in disciplined volleys.", "Split Shot", "Arrow Rain", "Suppressing Volley", "Skyfall Barrage", "ArrowBronze", "BowDraugrFang", "ArrowCarapace", "TrophyGjall", "Lord of Arrows", "Volleys gain +20% damage and cover a wider battlefield."),
                },
            };
            // Branch index 2. Tray prefix "rng_wild"; the callings use the prefixes "tr" and
            // "fal".
            var wilderness = new BranchDef
            {
                Name = "Wilderness", Color = "#79a85b",
                Description = "Own the hunting ground with traps, venom and a temporary winged companion.", BaseSpellHint = "Snare Trap",
                Tree = RangerBranchTree("rng_wild", "Trailcraft", "Forager", "Hidden Threat", "Wild Instinct", "Patient Hunter", "Master of the Wild", "TrophyDeer", "Root"),
                Subs = new[]
                {
                    RangerCalling("tr", "Trapper", "Control & Explosives", "A methodical hunter who turns terrain into a chain of snares, caltrops and violent surprises.", "Caltrops", "Explosive Trap", "Venom Mine", "Grand Hunt", "BronzeNails", "BombOoze", "Guck", "TrophyGoblinShaman", "Perfect Ambush", "Traps arm faster, strike harder and reset Snare Trap after the Grand Hunt."),
                    RangerCalling("fal", "Falconer", "Winged Companion", "A wild scout fighting beside a temporary raptor that marks prey and tears open the battlefield.", "Falcon Strike", "Scout's Mark", "Wingstorm", "Apex Companion", "Feathers", "TrophyHatchling", "TrophyDeathsquito", "TrophySeeker", "Bond of the Sky", "Your companion lasts longer and coordinated attacks deal +20% damage."),
                },
            };
            // Order here is the order SetBranch indices and LocKeys refer to, for example
            // "branch.Ranger.2" for Wilderness.
            return new[] { archery, skirmish, wilderness };
        }

        /// <summary>
        /// Builds a six-node tray whose ids are prefix plus a fixed suffix. The six name strings
        /// supply the display names. iconA decorates the root and iconB the row-1 right node; the
        /// rest use fixed icons.
        /// </summary>
        private static TalentNode[] RangerBranchTree(string prefix, string first, string second, string third, string fourth, string fifth, string notable, string iconA, string iconB)
        {
            // Unlike the hand-written trays, every non-root node here is gated. _breath and _focus
            // need _power, _reach needs _breath, _economy needs _focus, and the notable needs
            // _reach. Example: the prefix "rng_mark" gives rng_mark_power through
            // rng_mark_notable.
            return new[]
            {
                new TalentNode(prefix + "_power", first, "+4% Ranger ability damage per rank", 4, 0, 1, null, null, iconA),
                new TalentNode(prefix + "_breath", second, "+4% stamina regeneration per rank", 2, 1, 0, prefix + "_power", null, "MeadStaminaMinor"),
                new TalentNode(prefix + "_focus", third, "+3% bow and crossbow damage per rank", 2, 1, 2, prefix + "_power", null, iconB),
                new TalentNode(prefix + "_reach", fourth, "+4% projectile speed per rank", 2, 2, 0, prefix + "_breath", null, "Feathers"),
                new TalentNode(prefix + "_economy", fifth, "Ranger ability stamina cost -5% per rank", 2, 2, 2, prefix + "_focus", null, "MeadStaminaMedium"),
                new TalentNode(prefix + "_notable", notable, "+10% Ranger damage and Hunter's Focus activates 2 m sooner", 1, 3, 1, prefix + "_reach", NotableColor, "TrophySerpent"),
            };
        }

        /// <summary>
        /// Builds a 17-node calling whose ids are prefix plus fixed suffixes. abilityA to abilityD
        /// are spliced into names and descriptions, for example "Aimed Shot Mastery" for prefix
        /// "de". iconA to iconD pick icons, and capstoneName and capstoneDescription fill the
        /// capstone.
        /// </summary>
        private static SubSpecDef RangerCalling(string prefix, string name, string role, string description, string abilityA, string abilityB, string abilityC, string abilityD, string iconA, string iconB, string iconC, string iconD, string capstoneName, string capstoneDescription)
        {
            // Each node after row 0 is gated by the node one row above in its own column. The left
            // chain runs _power, _a_force, _b_force, _notable, _c_force, _tempo, _d_force,
            // _execution, _capstone; the right runs _vigor, _a_focus, _b_reach, _economy,
            // _c_reach, _survival, _d_reach, _d_focus. CapstoneId equals the last node's id, so
            // ExpandForLevel70 finds and moves it.
            return new SubSpecDef
            {
                Name = name,
                Role = role,
                Description = description,
                CapstoneId = prefix + "_capstone",
                Tree = new[]
                {
                    new TalentNode(prefix + "_power", "Hunter's Discipline", "+3% Ranger ability damage per rank", 5, 0, 0, null, null, iconA),
                    new TalentNode(prefix + "_vigor", "Endless Quiver", "+4% stamina regeneration per rank", 5, 0, 1, null, null, "MeadStaminaMedium"),
                    new TalentNode(prefix + "_a_force", abilityA + " Mastery", abilityA + " deals +8% damage per rank", 4, 1, 0, prefix + "_power", null, iconA),
                    new TalentNode(prefix + "_a_focus", "Swift " + abilityA, abilityA + " cooldown -1 s per rank", 3, 1, 1, prefix + "_vigor", null, "Flint"),
                    new TalentNode(prefix + "_b_force", abilityB + " Mastery", abilityB + " gains +8% power per rank", 4, 2, 0, prefix + "_a_force", null, iconB),
                    new TalentNode(prefix + "_b_reach", "Far-reaching " + abilityB, abilityB + " radius or range +1 m per rank", 3, 2, 1, prefix + "_a_focus", null, "Feathers"),
                    new TalentNode(prefix + "_notable", "Relentless Hunter", "+10% damage and +10% movement endurance", 1, 3, 0, prefix + "_b_force", NotableColor, iconA),
                    new TalentNode(prefix + "_economy", "Efficient Technique", "Ability stamina cost -4% per rank", 4, 3, 1, prefix + "_b_reach", null, "MeadStaminaMinor"),
                    new TalentNode(prefix + "_c_force", abilityC + " Mastery", abilityC + " deals +8% damage per rank", 5, 4, 0, prefix + "_notable", null, iconC),
                    new TalentNode(prefix + "_c_reach", "Wide " + abilityC, abilityC + " radius or reach +1 m per rank", 3, 4, 1, prefix + "_economy", null, "ArrowBronze"),
                    new TalentNode(prefix + "_tempo", "Hunting Rhythm", "Cooldowns recover 2% faster per rank", 5, 5, 0, prefix + "_c_force", null, "MeadStaminaMedium"),
                    new TalentNode(prefix + "_survival", "Wilderness Sense", "+3 armor and +3% stamina regeneration per rank", 5, 5, 1, prefix + "_c_reach", null, "TrollHide"),
                    new TalentNode(prefix + "_d_force", abilityD + " Mastery", abilityD + " deals +8% damage per rank", 5, 6, 0, prefix + "_tempo", null, iconD),
                    new TalentNode(prefix + "_d_reach", "Unbound " + abilityD, abilityD + " radius or reach +1 m per rank", 3, 6, 1, prefix + "_survival", null, "YggdrasilWood"),
                    new TalentNode(prefix + "_execution", "Clean Kill", "+15% damage against enemies below 35% health", 1, 7, 0, prefix + "_d_force", NotableColor, "TrophyGjall"),
                    new TalentNode(prefix + "_d_focus", "Perfect Timing", abilityD + " cooldown -5 s per rank", 3, 7, 1, prefix + "_d_reach", null, "Flint"),
                    new TalentNode(prefix + "_capstone", capstoneName, capstoneDescription, 1, 8, 0, prefix + "_execution", CapstoneColor, iconD),
                },
            };
        }
    }
}
