/*
 * Defines and registers the mod's status effects and keeps each player's permanent class passive
 * in step with their class. Register builds one instance per effect name, adds it through Jotunn,
 * and stores it together with its English texts so that RefreshLocalization can translate it again
 * later. EnsureApplied, RemoveAll and ApplyTimedEffect then add or remove effects on a player's
 * SEMan by the stable hash of the same names. Icons are copied from item prefabs on first use,
 * once ObjectDB is available. The SE_ classes below change damage, regeneration, stamina, carry
 * weight and armor, scaled by the local player's class level and talent ranks.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObleDor
{
    public static class PassiveEffects
    {
        /// <summary>
        /// Each constant is both the status effect's object name and, through GetStableHashCode,
        /// the key SEMan uses to find it, so the values must stay unique.
        /// </summary>
        public const string MageName = "SE_CDV_Mago";
        public const string BerserkerName = "SE_CDV_Berserker";
        public const string NecromancerName = "SE_CDV_Necromante";
        public const string RuneShieldName = "SE_CDV_Scudo";
        public const string FuryName = "SE_CDV_Furia";
        public const string IronSkinName = "SE_CDV_Ferro";
        public const string BoneArmorName = "SE_CDV_Ossa";
        public const string EinherjarName = "SE_CDV_Einherjar";
        public const string BlessingName = "SE_CDV_Blessing";
        public const string AegisName = "SE_CDV_Aegis";
        public const string GuardianName = "SE_CDV_Guardiano";
        public const string DruidName = "SE_CDV_Druido";
        public const string RangerName = "SE_CDV_Ranger";
        public const string RangerPaviseName = "SE_CDV_RangerPavise";
        public const string RangerWindrunnerName = "SE_CDV_RangerWindrunner";
        public const string ChallengeName = "SE_CDV_Sfida";
        public const string BulwarkName = "SE_CDV_Baluardo";
        public const string FortressName = "SE_CDV_Fortezza";
        public const string RampartName = "SE_CDV_Rampart";
        public const string ShieldWallName = "SE_CDV_Muro";
        public const string HymnName = "SE_CDV_Inno";
        public const string SwiftSongName = "SE_CDV_Corsa";
        public const string RegenSongName = "SE_CDV_Rigenerazione";
        public const string NatureFuryName = "SE_CDV_FuriaNatura";
        public const string FrostArmorName = "SE_CDV_Brina";
        public const string StormShroudName = "SE_CDV_Scariche";
        public const string WildHuntName = "SE_CDV_Caccia";
        public const string WildFormName = "SE_CDV_Forma";
        public const string BloodMoonName = "SE_CDV_LunaSangue";
        public const string WarSongName = "SE_CDV_CantoGuerra";
        public const string BarkwardName = "SE_CDV_Corteccia";
        public const string ThornplateName = "SE_CDV_Spuntoni";

        /// <summary>
        /// Only these seven classes have a permanent passive; for any other class value
        /// EnsureApplied removes all of them.
        /// </summary>
        private static readonly Dictionary<PlayerClass, string> PassiveByClass = new Dictionary<PlayerClass, string>
        {
            { PlayerClass.Mage, MageName },
            { PlayerClass.Berserker, BerserkerName },
            { PlayerClass.Necromancer, NecromancerName },
            { PlayerClass.Einherjar, EinherjarName },
            { PlayerClass.Guardian, GuardianName },
            { PlayerClass.Druid, DruidName },
            { PlayerClass.Ranger, RangerName }
        };
        /// <summary>
        /// Maps an effect name to an item prefab name whose icon the effect borrows. Several
        /// effects share one item.
        /// </summary>
        private static readonly Dictionary<string, string> IconItemByEffect = new Dictionary<string, string>
        {
            { MageName, "SurtlingCore" }, { RuneShieldName, "SurtlingCore" },
            { BerserkerName, "TrophyWolf" }, { FuryName, "TrophyWolf" },
            { IronSkinName, "ArmorIronChest" },
            { NecromancerName, "TrophySkeleton" }, { BoneArmorName, "BoneFragments" },
            { EinherjarName, "Feathers" }, { BlessingName, "MeadStaminaMedium" },
            { AegisName, "ShieldSilver" }, { GuardianName, "ShieldBanded" },
            { DruidName, "AncientSeed" },
            { RangerName, "BowHuntsman" }, { RangerPaviseName, "ShieldIronTower" }, { RangerWindrunnerName, "Feathers" },
            { ChallengeName, "ShieldWood" }, { BulwarkName, "ArmorPaddedCuirass" }, { FortressName, "ShieldSerpentscale" }, { RampartName, "ShieldBronzeBuckler" }, { ShieldWallName, "ShieldIronTower" },
            { HymnName, "Resin" }, { SwiftSongName, "Feathers" }, { RegenSongName, "Honey" },
            { NatureFuryName, "Thistle" }, { FrostArmorName, "ArmorWolfChest" }, { StormShroudName, "Wisp" },
            { WildHuntName, "TrophyWolf" }, { WildFormName, "TrophyWolf" },
            { BloodMoonName, "TrophyWolf" },
            { WarSongName, "AncientSeed" },
            { BarkwardName, "TrollHide" }, { ThornplateName, "ShieldSerpentscale" }
        };

        /// <summary>
        /// The instances built by Create, keyed by effect name; AssignIcon, RefreshLocalization and
        /// RemoveAll all work from this map.
        /// </summary>
        private static readonly Dictionary<string, StatusEffect> Registered = new Dictionary<string, StatusEffect>();
        /// <summary>
        /// Keeps the English display name and tooltip for each effect, in creation order, as
        /// fallbacks for later localization passes.
        /// </summary>
        private static readonly List<KeyValuePair<string, string[]>> EffectTexts = new List<KeyValuePair<string, string[]>>();

        /// <summary>
        /// Must run before any effect is added to a player, because the SEMan lookups by hash only
        /// find effects registered through ItemManager here.
        /// </summary>
        public static void Register()
        {
            // A ttl of 0 is used for the class passives that EnsureApplied keeps on permanently;
            // the timed effects are given their duration in seconds.
            Create<SE_MagePassive>(MageName, "Way of the Mage", "Elemental damage and stamina/eitr regeneration increased for every class level.", 0f);
            Create<SE_BerserkerPassive>(BerserkerName, "Way of the Berserker", "Melee damage increased, cheaper attacks and more carry weight for every class level.", 0f);
            Create<SE_NecromancerPassive>(NecromancerName, "Way of the Necromancer", "Poison and spirit damage increased, regeneration from beyond the grave for every class level.", 0f);
            Create<SE_RuneShield>(RuneShieldName, "Rune Shield", "A barrier of runes hardens your defense.", 20f);
            Create<SE_Fury>(FuryName, "Berserker Fury", "Increased damage and attacks that barely consume stamina.", 15f);
            Create<SE_IronSkin>(IronSkinName, "Iron Skin", "Your skin is hard as iron.", 20f);
            Create<SE_BoneArmor>(BoneArmorName, "Bone Armor", "Ancient bones protect you.", 20f);
            Create<SE_EinherjarPassive>(EinherjarName, "Way of the Einherjar", "Lightning and spirit damage increased, lighter jumps and softer landings for every class level.", 0f);
            Create<SE_BattleBlessing>(BlessingName, "Battle Blessing", "The gods favor your strikes.", 12f);
            Create<SE_Aegis>(AegisName, "Aegis of Valhalla", "A divine shield hardens your defense.", 20f);
            Create<SE_GuardianPassive>(GuardianName, "Way of the Guardian", "Armor and health regeneration increased for every class level: you are the shield of your fellows.", 0f);
            Create<SE_DruidPassive>(DruidName, "Way of the Druid", "Pierce and poison damage increased, stamina/eitr regeneration for every class level: nature sustains you.", 0f);
            Create<SE_RangerPassive>(RangerName, "Way of the Ranger", "Hunter's Focus empowers distant bow and crossbow attacks until a nearby foe breaks your aim.", 0f);
            Create<SE_RangerPavise>(RangerPaviseName, "Pavise", "A field shield anchors your stance and hardens your armor.", 12f);
            Create<SE_RangerWindrunner>(RangerWindrunnerName, "Windrunner", "The wind carries your stride and refills your breath.", 12f);
            Create<SE_Challenge>(ChallengeName, "Challenge", "Your defiance hardens you against the foes you provoke.", 8f);
            Create<SE_Bulwark>(BulwarkName, "Iron Bulwark", "You are an unmovable wall.", 20f);
            Create<SE_Fortress>(FortressName, "Living Fortress", "A fortress of flesh and steel.", 20f);
            Create<SE_Rampart>(RampartName, "Rampart", "A guardian's shield covers you.", 10f);
            Create<SE_ShieldWall>(ShieldWallName, "Shield Wall", "The skjaldborg protects everyone inside.", 15f);
            Create<SE_WarHymn>(HymnName, "Forest Blessing", "The wild strength of the forest drives your blows.", 12f);
            Create<SE_SwiftSong>(SwiftSongName, "Wind's Grace", "The wind itself lightens your steps.", 20f);
            Create<SE_RegenSong>(RegenSongName, "Forest's Embrace", "The forest knits your wounds closed.", 10f);
            Create<SE_NatureFury>(NatureFuryName, "Nature's Fury", "The forest's rage flows through your strikes.", 12f);
            Create<SE_FrostArmor>(FrostArmorName, "Frost Armor", "A shell of living ice hardens your defense.", 25f);
            Create<SE_StormShroud>(StormShroudName, "Storm Shroud", "Crackling static lashes whoever strikes you.", 15f);
            Create<SE_WildHunt>(WildHuntName, "Wild Hunt", "The thrill of the hunt: harder blows, lighter steps, tireless.", 15f);
            Create<SE_WildForm>(WildFormName, "Wild Shape", "You wear the beast's shape: its strength, its hide, its speed.", 0f);
            Create<SE_BloodMoon>(BloodMoonName, "Blood Moon", "The pack's fury burns in your blows.", 15f);
            Create<SE_WarSong>(WarSongName, "War Song", "The skald's anthem hardens and emboldens you.", 20f);
            Create<SE_Barkward>(BarkwardName, "Barkward", "Living bark shields your body.", 20f);
            Create<SE_Thornplate>(ThornplateName, "Thornplate", "Spiked bulwark: attackers are torn on your shield.", 20f);
        }

        /// <summary>
        /// Builds a ScriptableObject instance of the given effect type, localizes its texts,
        /// registers it with Jotunn and records it in both lookup collections.
        /// </summary>
        private static void Create<T>(string name, string displayName, string tooltip, float ttl = 0f) where T : StatusEffect
        {
            T effect = ScriptableObject.CreateInstance<T>();
            // The object name set here is what GetStableHashCode is computed from elsewhere, so it
            // has to equal the constant used for lookups.
            effect.name = name;
            // The localization key is "se." plus the effect name plus ".name" or ".tooltip", and
            // the English text is the fallback.
            effect.m_name = Loc.T("se." + name + ".name", displayName);
            effect.m_tooltip = Loc.T("se." + name + ".tooltip", tooltip);
            effect.m_ttl = ttl;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, false));
            // Assigning by index means a repeated name replaces the stored instance instead of
            // throwing.
            Registered[name] = effect;
            EffectTexts.Add(new KeyValuePair<string, string[]>(name, new[] { displayName, tooltip }));
        }

        /// <summary>
        /// Rewrites every registered effect's name and tooltip through Loc, using the same keys and
        /// stored fallbacks as Create, so it can run again whenever the translations change.
        /// </summary>
        public static void RefreshLocalization()
        {
            foreach (KeyValuePair<string, string[]> entry in EffectTexts)
            {
                StatusEffect effect;
                if (Registered.TryGetValue(entry.Key, out effect) && effect != null)
                {
                    effect.m_name = Loc.T("se." + entry.Key + ".name", entry.Value[0]);
                    effect.m_tooltip = Loc.T("se." + entry.Key + ".tooltip", entry.Value[1]);
                }
            }
        }

        /// <summary>Keep the permanent class passive in sync with the player's current class.</summary>
        public static void EnsureApplied(Player player)
        {
            // A player with no SEMan is left unchanged.
            SEMan seMan = player.GetSEMan();
            if (seMan == null)
            {
                return;
            }
            // Each of the seven entries is checked on every call: the matching class passive is
            // added if missing and every other passive that is present is removed.
            PlayerClass current = ClassSystem.GetClass(player);
            foreach (KeyValuePair<PlayerClass, string> entry in PassiveByClass)
            {
                // Effects are found by the stable hash of their name, matching the name that
                // Create assigned.
                int hash = entry.Value.GetStableHashCode();
                if (entry.Key == current)
                {
                    if (!seMan.HaveStatusEffect(hash))
                    {
                        // The icon is filled in just before the passive is added, because ObjectDB
                        // may not have existed yet when Register ran.
                        AssignIcon(entry.Value);
                        seMan.AddStatusEffect(hash, false, 0, 0f);
                    }
                }
                else if (seMan.HaveStatusEffect(hash))
                {
                    // Removing the old passive on a class change stops it from stacking with the
                    // new one.
                    seMan.RemoveStatusEffect(hash, true);
                }
            }
        }

        /// <summary>
        /// Removes every effect in Registered, both the class passives and the timed buffs.
        /// </summary>
        public static void RemoveAll(Player player)
        {
            SEMan seMan = player.GetSEMan();
            if (seMan == null)
            {
                return;
            }
            foreach (string name in Registered.Keys)
            {
                seMan.RemoveStatusEffect(name.GetStableHashCode(), true);
            }
        }

        /// <summary>
        /// Adds the named effect to the player by hash and, when ttlOverride is positive, sets the
        /// ttl on the effect instance AddStatusEffect returned. For example, 8 replaces the
        /// registered 20 seconds, while 0 keeps the registered duration.
        /// </summary>
        public static void ApplyTimedEffect(Player player, string name, float ttlOverride = 0f)
        {
            // The icon is resolved first, so the effect has its icon when it is added.
            AssignIcon(name);
            StatusEffect effect = player.GetSEMan().AddStatusEffect(name.GetStableHashCode(), true, 0, 0f);
            // AddStatusEffect can return null, so the ttl is set only when an effect actually came
            // back.
            if (effect != null && ttlOverride > 0f)
            {
                effect.m_ttl = ttlOverride;
            }
        }

        /// <summary>
        /// Fills an effect's icon once from the mapped item's ItemDrop. It returns early for
        /// unknown effects, when the icon is already set or while ObjectDB is not loaded, and in
        /// those cases a later call tries again.
        /// </summary>
        private static void AssignIcon(string effectName)
        {
            StatusEffect effect;
            if (!Registered.TryGetValue(effectName, out effect) || effect.m_icon != null || ObjectDB.instance == null)
            {
                return;
            }
            string item;
            if (!IconItemByEffect.TryGetValue(effectName, out item))
            {
                return;
            }
            // Any exception while looking up the prefab is swallowed, so a missing icon never
            // stops the effect from being applied.
            try
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(item);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop != null)
                {
                    effect.m_icon = drop.m_itemData.GetIcon();
                }
            }
            catch
            {
                // Icon lookup must never break class setup shown to the player.
            }
        }
    }

    /// <summary>
    /// Shared helpers for class passive status effects: read the local player level and
    /// the local player's talent ranks, and identify combat skills.
    /// </summary>
    public abstract class SE_ClassBase : StatusEffect
    {
        /// <summary>
        /// Reads the level of the local player, not of the effect's owner, and falls back to 1 when
        /// there is no local player. All scaling below depends on it.
        /// </summary>
        protected static int Lvl
        {
            get
            {
                Player player = Player.m_localPlayer;
                return player != null ? ClassSystem.GetLevel(player) : 1;
            }
        }

        /// <summary>
        /// These helpers also query Player.m_localPlayer, so talent-based bonuses reflect the local
        /// player's talents.
        /// </summary>
        protected static bool HasTalent(string talentId)
        {
            return TalentSystem.Has(Player.m_localPlayer, talentId);
        }

        protected static int TalentRank(string talentId)
        {
            return TalentSystem.Rank(Player.m_localPlayer, talentId);
        }

        protected static bool HasSynergy(string synergyId)
        {
            return TalentSystem.HasSynergy(Player.m_localPlayer, synergyId);
        }

        protected static bool IsAltSpec
        {
            get { return SpecSystem.IsAlternative(Player.m_localPlayer); }
        }

        /// <summary>True for combat skills that benefit from melee-style Berserker/Class bonuses.</summary>
        protected static bool IsMeleeSkill(Skills.SkillType skill)
        {
            // Exactly seven skills count as melee; every other skill, ranged weapons included,
            // gets no melee bonus.
            switch (skill)
            {
                case Skills.SkillType.Swords:
                case Skills.SkillType.Knives:
                case Skills.SkillType.Clubs:
                case Skills.SkillType.Polearms:
                case Skills.SkillType.Spears:
                case Skills.SkillType.Axes:
                case Skills.SkillType.Unarmed:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>Way of the Mage: elemental damage and regeneration that scale with class level.</summary>
    public class SE_MagePassive : SE_ClassBase
    {
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Scales the five elemental damage types only. At level 20 the factor is 1.2, so 50
            // fire damage becomes 60, while physical damage is unchanged.
            float bonus = 1f + 0.01f * Lvl; // +1% per level
            hitData.m_damage.m_fire *= bonus;
            hitData.m_damage.m_frost *= bonus;
            hitData.m_damage.m_lightning *= bonus;
            hitData.m_damage.m_poison *= bonus;
            hitData.m_damage.m_spirit *= bonus;
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            float regenBonus = 1f + 0.005f * Lvl; // +0.5% per level
            // The level factor is multiplied by a talent factor. At level 10 with two ranks in the
            // first talent and none in the others: 1.05 × 1.08 = 1.134.
            staminaRegen *= regenBonus * (1f + 0.04f * TalentRank("fb_warmblood") + 0.10f * (TalentRank("fr_frozenheart") + TalentRank("lt_stormsoul")));
        }

        public override void ModifyEitrRegen(ref float eitrRegen)
        {
            // Ranks from six talents are summed, and each rank adds 7% on top of the level bonus.
            // At level 10 with 3 ranks in total: 1.15 × 1.21 ≈ 1.39.
            int islandRanks = TalentRank("pyr_manawell") + TalentRank("smn_manawell") + TalentRank("cry_manawell") +
                              TalentRank("fw_manawell") + TalentRank("st_manawell") + TalentRank("tm_manawell");
            float regenBonus = 1f + 0.015f * Lvl; // +1.5% per level
            eitrRegen *= regenBonus * (1f + 0.07f * islandRanks);
        }

        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            int islandRanks = TalentRank("pyr_vitality") + TalentRank("smn_vitality") + TalentRank("cry_vitality") +
                              TalentRank("fw_vitality") + TalentRank("st_vitality") + TalentRank("tm_vitality");
            // Health regeneration depends only on talent ranks, at 5% per rank, with no level
            // term.
            regenMultiplier *= 1f + 0.05f * islandRanks;
        }

        public override void ModifyArmorMods(ref float armorMods)
        {
            // Adds a flat 4 per rank to armorMods instead of multiplying it.
            armorMods += 4f * (TalentRank("fb_emberward") + TalentRank("fr_rimeguard"));
        }
    }

    /// <summary>Way of the Berserker: melee damage, cheaper attacks, more carry weight.</summary>
    public class SE_BerserkerPassive : SE_ClassBase
    {
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            if (IsMeleeSkill(skill))
            {
                // ApplyModifier scales the whole hit, and only for melee skills. At level 20 the
                // factor is 1.15.
                hitData.ApplyModifier(1f + 0.0075f * Lvl); // +0.75% per level
            }
        }

        public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            // The multiplier never drops below 0.5: at level 40 it is 0.8, and from level 100
            // upward it stays at 0.5.
            staminaUse *= Mathf.Max(0.5f, 1f - 0.005f * Lvl); // -0.5% per level, at most -50%
        }

        public override void ModifyMaxCarryWeight(float baseLimit, ref float limit)
        {
            // A flat addition, so level 20 gives +30 carry weight.
            limit += 1.5f * Lvl; // +1.5 carry weight per level
        }

        public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
        {
            // Each rank in the two talents removes 10% of the run drain, so 2 ranks in total leave
            // 0.8 of it.
            drain *= 1f - 0.10f * (TalentRank("hu_swift") + TalentRank("wh_swift"));
        }

        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            int islandRanks = TalentRank("jug_vitality") + TalentRank("ea_vitality") + TalentRank("rv_vitality") +
                              TalentRank("ra_vitality") + TalentRank("la_vitality") + TalentRank("wh_vitality");
            // Six vitality talents are summed at 5% per rank.
            regenMultiplier *= 1f + 0.05f * islandRanks;
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            int islandRanks = TalentRank("jug_endurance") + TalentRank("ea_endurance") + TalentRank("rv_endurance") +
                              TalentRank("ra_endurance") + TalentRank("la_endurance") + TalentRank("wh_endurance");
            // The six endurance ranks and three more talent ranks are added into one count, at 4%
            // per rank. With 5 ranks in total the result is 1.2.
            staminaRegen *= 1f + 0.04f * (islandRanks + TalentRank("cr_endure") + TalentRank("re_endure") + TalentRank("hu_endure"));
        }

        public override void ModifyArmorMods(ref float armorMods)
        {
            int islandRanks = TalentRank("jug_toughness") + TalentRank("ea_toughness") + TalentRank("rv_toughness") +
                              TalentRank("ra_toughness") + TalentRank("la_toughness") + TalentRank("wh_toughness");
            // Armor grows by 4 per rank across nine talents, added to armorMods.
            armorMods += 4f * (islandRanks + TalentRank("cr_hardy") + TalentRank("re_hardy") + TalentRank("hu_hardy"));
        }
    }

    /// <summary>Way of the Necromancer: poison and spirit damage, regeneration scaling with class level.</summary>
    public class SE_NecromancerPassive : SE_ClassBase
    {
        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
        {
            // Only poison and spirit damage are scaled. At level 10 the factor is 1.15, so 40
            // poison becomes 46.
            float bonus = 1f + 0.015f * Lvl; // +1.5% per level
            hitData.m_damage.m_poison *= bonus;
            hitData.m_damage.m_spirit *= bonus;
        }

        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            int islandRanks = TalentRank("sp_gravevigor") + TalentRank("pes_vitality") + TalentRank("bli_vitality") +
                              TalentRank("rea_vitality") + TalentRank("ban_vitality") + TalentRank("bn_vitality") + TalentRank("bl_vitality") + TalentRank("dk_vitality");
            float baseBonus = 1f + 0.005f * Lvl; // +0.5% per level
            // The level bonus of 0.5% per level multiplies a talent bonus of 5% per rank summed
            // over eight talents.
            regenMultiplier *= baseBonus * (1f + 0.05f * islandRanks);
        }

        public override void ModifyEitrRegen(ref float eitrRegen)
        {
            int islandRanks = TalentRank("pl_darkmind") + TalentRank("pes_darkmind") + TalentRank("bli_darkmind") +
                              TalentRank("rea_darkmind") + TalentRank("ban_darkmind") + TalentRank("bn_darkmind") + TalentRank("bl_darkmind") + TalentRank("dk_darkmind");
            float baseBonus = 1f + 0.01f * Lvl; // +1% per level
            // At level 10 with 2 ranks in total: 1.10 × 1.10 = 1.21.
            eitrRegen *= baseBonus * (1f + 0.05f * islandRanks);
        }

        public override void ModifyArmorMods(ref float armorMods)
        {
            int islandRanks = TalentRank("sp_boneskin") + TalentRank("pl_boneskin") + TalentRank("bn_bonearmor") +
                              TalentRank("pes_boneskin") + TalentRank("bli_boneskin") + TalentRank("rea_boneskin") + TalentRank("ban_boneskin") + TalentRank("bl_boneskin") + TalentRank("dk_boneskin");
            // Nine armor talents are summed and each rank adds 4 to armorMods.
            armorMods += 4f * islandRanks;
        }
    }

    /// <summary>Rune Shield: defense barrier adding a fixed armor bonus that grows with level and talent.</summary>
    public class SE_RuneShield : SE_ClassBase
    {
        public override void ModifyArmorMods(ref float armorMods)
        {
            // A flat base of 100 plus 2 per level plus 10 per talent rank. At level 10 with 2
            // ranks: 100 + 20 + 20 = 140 added.
            armorMods += 100f + 2f * Lvl + 10f * TalentRank("rw_runearmor");
        }
    }
}
