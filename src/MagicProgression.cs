/*
 * Adds tiered class catalysts and Eitr foods to the game, gives casters a larger Eitr pool, and
 * decides which resource and which gear each class's abilities need. Nothing is built until Jotunn
 * reports vanilla prefabs; RegisterItems then builds each catalyst and food from the static
 * definition tables. AddCatalyst fills the class lookup sets and the per-name pool map, which the
 * equipment tests and FocusPool read later. The Eitr bonus reaches the player through a Harmony
 * prefix on Player.SetMaxEitr, and a postfix on Player.Load rebuilds the pool once saved data is
 * in. Equipment checks route by restriction mode, class, calling branch and sub-spec into
 * class-wide rules, calling profiles or Druid wild-shape rules, each returning a localized
 * requirement text with the pass or fail.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace ObleDor
{
    /// <summary>
    /// Pre-Mistlands magic: five tiers of Mage, Necromancer and Druid
    /// catalysts, Eitr foods, class resources and equipment rules.
    /// Tier I is crafted at workbench level 1, Tiers II to V at forge
    /// levels 1 to 4.
    /// </summary>
    public static class MagicProgression
    {
        /// <summary>
        /// Prepended to every definition id to form the new prefab name, so the catalyst sets hold
        /// these prefixed names and PrefabName results are compared against them.
        /// </summary>
        private const string Prefix = "WotG_";

        /// <summary>
        /// One crafting ingredient: Amount is needed for the first craft and PerLevel for each
        /// quality upgrade, both handed to Jotunn's AddRequirement in NewConfig.
        /// </summary>
        private sealed class Requirement
        {
            public string Item;
            public int Amount;
            public int PerLevel;

            public Requirement(string item, int amount, int perLevel = 0)
            {
                Item = item;
                Amount = amount;
                PerLevel = perLevel;
            }
        }

        /// <summary>
        /// Data for one catalyst: Prefab is the new prefab name, Clone the vanilla prefab it
        /// copies, and Damage both sets the damage split and raises durability.
        /// </summary>
        private sealed class CatalystDef
        {
            public string Prefab;
            public string Clone;
            public string Name;
            public string Description;
            public PlayerClass Class;
            public string Station;
            public int StationLevel;
            public float Damage;
            public float EitrCost;
            /// <summary>
            /// Druid entries use ElementalMagic here, which is why IsMageCatalyst has to exclude
            /// registered Druid catalysts.
            /// </summary>
            public Skills.SkillType Skill;
            public Color Tint;
            public Requirement[] Requirements;
        }

        /// <summary>
        /// Data for one Eitr food; Health, Stamina and Eitr go straight into the item's food values
        /// and Duration into its burn time.
        /// </summary>
        private sealed class FoodDef
        {
            public string Prefab;
            public string Clone;
            public string Name;
            public string Description;
            public string Station;
            public int StationLevel;
            public float Health;
            public float Stamina;
            public float Eitr;
            public float Duration;
            public Requirement[] Requirements;
        }

        /// <summary>
        /// Prefab names of registered Mage catalysts, filled by AddCatalyst and read by
        /// IsRegisteredCatalyst; comparisons ignore case.
        /// </summary>
        private static readonly HashSet<string> MageCatalysts =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> NecromancerCatalysts =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> DruidCatalysts =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Eitr pool per catalyst display name rather than prefab name, because FocusPool reads
        /// m_shared.m_name from the equipped item; for example Corewood Staff maps to 15.
        /// </summary>
        private static readonly Dictionary<string, float> CatalystPools =
            new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

        // +10 / +15 / +20 / +25 / +30 Eitr for the five tiers.
        private static readonly float[] PoolByTier = { 10f, 15f, 20f, 25f, 30f };

        /// <summary>
        /// Set on the first RegisterItems call so a repeated OnVanillaPrefabsAvailable event cannot
        /// add the items twice.
        /// </summary>
        private static bool _registered;

        /// <summary>Registers every pre-Mistlands catalyst and food.</summary>
        public static void Register()
        {
            // Only subscribes: every catalyst and food clones a vanilla prefab, so building must
            // wait for Jotunn's event. RegisterItems unsubscribes itself after running.
            PrefabManager.OnVanillaPrefabsAvailable += RegisterItems;
        }

        /// <summary>Patches Player.SetMaxEitr for class and focus reserves.</summary>
        public static void Apply(Harmony harmony)
        {
            // Picks the SetMaxEitr overload taking a float and a bool, the same signature
            // LoadPostfix later calls.
            var setMaxEitr = AccessTools.Method(typeof(Player), "SetMaxEitr", new[] { typeof(float), typeof(bool) });
            // When SetMaxEitr is missing the method returns before patching Load as well, since
            // the Load postfix only rebuilds a pool that the prefix would extend.
            if (setMaxEitr == null)
            {
                Logger.LogError("Player.SetMaxEitr not found: class Eitr reserves are disabled.");
                return;
            }
            // The prefix adds BaseEitrBonus to the requested maximum, so every SetMaxEitr call,
            // whatever its caller, picks up the class and focus reserve.
            harmony.Patch(setMaxEitr, prefix: new HarmonyMethod(typeof(MagicProgression), nameof(SetMaxEitrPrefix)));

            // Recalculate the pool once the character and its foods have loaded.
            var load = AccessTools.Method(typeof(Player), "Load", new[] { typeof(ZPackage) });
            if (load == null)
            {
                Logger.LogError("Player.Load not found: the Eitr reserve may double for a second after login.");
                return;
            }
            harmony.Patch(load, postfix: new HarmonyMethod(typeof(MagicProgression), nameof(LoadPostfix)));
        }

        /// <summary>Returns the real ability resource for a player's class and calling.</summary>
        public static AbilityResource ResourceFor(Player player)
        {
            // A missing player gets Stamina, the same answer as the default arm of the table
            // below.
            if (player == null)
            {
                return AbilityResource.Stamina;
            }
            // Resolves class and calling branch from the player, then defers to the pure table.
            return ResourceFor(ClassSystem.GetClass(player), BranchSystem.GetBranch(player));
        }

        /// <summary>Pure resource table by class and calling branch.</summary>
        public static AbilityResource ResourceFor(PlayerClass cls, int branch)
        {
            // Negative branches, meaning no calling chosen yet, land on the non-matching arm: a
            // Druid with branch -1 spends Eitr, a Guardian with branch -1 spends Stamina.
            // Berserker and Ranger reach the default and always spend Stamina.
            switch (cls)
            {
                case PlayerClass.Mage:
                case PlayerClass.Necromancer:
                    return AbilityResource.Eitr;
                case PlayerClass.Druid:
                    // Druid branch 0 is the calling that CanCastWithEquipment routes to the
                    // wild-shape rules; it spends Stamina.
                    return branch == 0 ? AbilityResource.Stamina : AbilityResource.Eitr;
                case PlayerClass.Einherjar:
                    return branch == 1 ? AbilityResource.Stamina : AbilityResource.Eitr;
                case PlayerClass.Guardian:
                    return branch == 2 ? AbilityResource.Eitr : AbilityResource.Stamina;
                default:
                    return AbilityResource.Stamina;
            }
        }

        /// <summary>Base Eitr reserve before ordinary Eitr food extension.</summary>
        public static float BaseEitrBonus(Player player)
        {
            // Every path that does not reach the formula returns 0, so a null player, no class, or
            // a hybrid on a Stamina calling adds nothing to SetMaxEitr.
            if (player == null)
            {
                return 0f;
            }
            PlayerClass cls = ClassSystem.GetClass(player);
            if (cls == PlayerClass.None)
            {
                return 0f;
            }
            // Mage and Necromancer always get a reserve; hybrids get one only while their calling
            // spends Eitr, so a Druid on branch 0 or an Einherjar on branch 1 gets 0.
            bool pureCaster = cls == PlayerClass.Mage || cls == PlayerClass.Necromancer;
            if (!pureCaster && ResourceFor(player) != AbilityResource.Eitr)
            {
                return 0f;
            }
            int level = ClassSystem.GetLevel(player);
            // Worked numbers: a level 10 Mage gets 25 + 10 = 35 and a level 10 Guardian on branch
            // 2 gets 15 + 0.6 × 10 = 21; the held focus pool is then added, so that Mage with a
            // Tier III catalyst reaches 55.
            float classBonus = pureCaster ? 25f + level : 15f + 0.6f * level;
            return classBonus + FocusPool(player);
        }

        private static float FocusPool(Player player)
        {
            // Takes the larger of the two hands rather than their sum, so holding two catalysts
            // grants only the bigger pool.
            return Mathf.Max(FocusPool(player.m_rightItem), FocusPool(player.m_leftItem));
        }

        private static float FocusPool(ItemDrop.ItemData item)
        {
            // Looks the display name up in CatalystPools; empty hands, items without shared data
            // and any item not registered as a catalyst add 0.
            string name = item != null && item.m_shared != null ? item.m_shared.m_name : string.Empty;
            return string.IsNullOrEmpty(name) || !CatalystPools.TryGetValue(name, out float pool) ? 0f : pool;
        }

        // -----------------------------------------------------------------
        // Public helper API
        // -----------------------------------------------------------------

        /// <summary>True when the player has enough of the ability's real resource.</summary>
        public static bool HasResource(Player player, AbilityResource resource, float amount)
        {
            // Any resource other than Eitr is treated as Stamina. This expects a non-null player,
            // unlike ResourceFor.
            return resource == AbilityResource.Eitr ? player.HaveEitr(amount) : player.HaveStamina(amount);
        }

        /// <summary>Spends an ability cost against its own class resource.</summary>
        public static void UseResource(Player player, AbilityResource resource, float amount)
        {
            // Uses the same split as HasResource, so a check followed by a spend with the same
            // resource value touches one pool.
            if (resource == AbilityResource.Eitr)
            {
                player.UseEitr(amount);
            }
            else
            {
                player.UseStamina(amount);
            }
        }

        /// <summary>Display name of an ability resource.</summary>
        public static string ResourceName(AbilityResource resource)
        {
            // Loc.T takes a localization key and an English fallback text.
            return resource == AbilityResource.Eitr
                ? Loc.T("ui.resource.eitr", "Eitr")
                : Loc.T("ui.resource.stamina", "stamina");
        }

        /// <summary>Compact one-letter resource marker for hotbar cost text.</summary>
        public static string ResourceShort(AbilityResource resource)
        {
            return resource == AbilityResource.Eitr
                ? Loc.T("ui.resource.eitr.short", "E")
                : Loc.T("ui.resource.stamina.short", "S");
        }

        // -----------------------------------------------------------------
        // Equipment profiles
        // -----------------------------------------------------------------

        /// <summary>Tests an ability against class or class-plus-calling gear rules.</summary>
        public static bool CanCastWithEquipment(Player player, SpellDef spell, out string requirement)
        {
            // Starts empty so every early pass reports no rule.
            requirement = string.Empty;
            // A null setting, Off mode, or a null player or spell lets the cast through with no
            // gear rule.
            if (player == null || spell == null || ClassiPlugin.EquipmentRestrictions == null ||
                ClassiPlugin.EquipmentRestrictions.Value == EquipmentRestrictionMode.Off)
            {
                return true;
            }
            ItemDrop.ItemData right = player.m_rightItem;
            ItemDrop.ItemData left = player.m_leftItem;
            PlayerClass cls = ClassSystem.GetClass(player);
            int branch = BranchSystem.GetBranch(player);

            // Wild-shape Druids are routed before the mode test, so even in Class mode their
            // abilities follow CanUseWildShapeAbility.
            if (cls == PlayerClass.Druid && branch == 0)
            {
                return CanUseWildShapeAbility(player, spell, right, left, out requirement);
            }
            // Class mode, or a player with no calling yet, uses the broad per-class rule;
            // otherwise the calling profile decides, and only that path reads the sub-spec.
            if (ClassiPlugin.EquipmentRestrictions.Value == EquipmentRestrictionMode.Class || branch < 0)
            {
                return ValidateClassEquipment(cls, right, left, out requirement);
            }
            return EvaluateBranchProfile(cls, branch, BranchSystem.GetSubSpec(player), right, left, out requirement);
        }

        /// <summary>Shared chat/tooltip text for the active equipment rule.</summary>
        public static string CallingRequirement(Player player)
        {
            // Follows the same routing as CanCastWithEquipment but yields only the text.
            if (player == null || ClassiPlugin.EquipmentRestrictions == null ||
                ClassiPlugin.EquipmentRestrictions.Value == EquipmentRestrictionMode.Off)
            {
                return string.Empty;
            }
            PlayerClass cls = ClassSystem.GetClass(player);
            int branch = BranchSystem.GetBranch(player);
            if (cls == PlayerClass.Druid && branch == 0)
            {
                // Wild-shape text is fixed here, since CanUseWildShapeAbility chooses its text by
                // spell and current form.
                return Loc.T("ui.equip.druidform", "Requires empty hands, claws, a Druid focus or an animal form");
            }
            string requirement;
            if (ClassiPlugin.EquipmentRestrictions.Value == EquipmentRestrictionMode.Class || branch < 0)
            {
                // Null hands are passed because only the text is wanted and the pass or fail is
                // discarded; every class arm in both helpers sets the text before testing hands,
                // so it does not depend on gear.
                ValidateClassEquipment(cls, null, null, out requirement);
            }
            else
            {
                EvaluateBranchProfile(cls, branch, BranchSystem.GetSubSpec(player), null, null, out requirement);
            }
            return requirement;
        }

        /// <summary>True when a newly selected item can satisfy the active equipment rule.</summary>
        public static bool ItemFitsCalling(Player player, ItemDrop.ItemData item)
        {
            // Judges one candidate item, not a pair of hands, so combined rules accept either part
            // alone: Guardian branch 1 takes a shield by itself or a one-handed club by itself.
            if (player == null || item == null || item.m_shared == null)
            {
                return false;
            }
            PlayerClass cls = ClassSystem.GetClass(player);
            int branch = BranchSystem.GetBranch(player);
            // Unlike CanCastWithEquipment, a missing setting counts as class-only here; Off mode
            // with a chosen calling still gets the calling rules.
            bool classOnly = ClassiPlugin.EquipmentRestrictions == null ||
                ClassiPlugin.EquipmentRestrictions.Value == EquipmentRestrictionMode.Class ||
                branch < 0;
            switch (cls)
            {
                // Caster classes ignore mode and calling, so only their own catalyst kind fits;
                // Druids also accept Unarmed-skill items.
                case PlayerClass.Mage:
                    return IsMageCatalyst(item);
                case PlayerClass.Necromancer:
                    return IsNecromancerCatalyst(item);
                case PlayerClass.Druid:
                    return IsDruidTool(item);
                case PlayerClass.Berserker:
                    if (classOnly)
                    {
                        return IsMelee(item);
                    }
                    if (branch == 0)
                    {
                        return IsTwoHandedMelee(item);
                    }
                    // Berserker callings: 0 takes two-handed melee, 1 a sword, axe or knife, and
                    // any other branch a spear or polearm.
                    return branch == 1 ? IsRendingWeapon(item) : IsHuntingWeapon(item);
                case PlayerClass.Einherjar:
                    if (classOnly)
                    {
                        return IsMelee(item);
                    }
                    if (branch == 1)
                    {
                        return IsHuntingWeapon(item);
                    }
                    // Branch 2 accepts each half of its spear-or-melee-with-shield profile
                    // separately, a shield included; branch 0 and other branches take any melee
                    // item.
                    return branch == 2 ? IsHuntingWeapon(item) || IsOneHandedMelee(item) || IsShield(item) :
                        IsMelee(item);
                case PlayerClass.Guardian:
                    if (classOnly)
                    {
                        return IsShield(item);
                    }
                    if (branch == 1)
                    {
                        return IsShield(item) || (IsSkill(item, Skills.SkillType.Clubs) && !IsTwoHanded(item));
                    }
                    if (branch == 2)
                    {
                        return IsShield(item) || IsOneHandedMelee(item);
                    }
                    return IsShield(item);
                case PlayerClass.Ranger:
                    if (classOnly)
                    {
                        return IsRangerWeapon(item);
                    }
                    // Branch 0 splits by sub-spec: sub 1 takes crossbows only, any other sub on
                    // branch 0 and all of branch 1 take bows only, and later branches take either.
                    if (branch == 0 && BranchSystem.GetSubSpec(player) == 1)
                    {
                        return IsSkill(item, Skills.SkillType.Crossbows);
                    }
                    return (branch == 0 || branch == 1) ? IsSkill(item, Skills.SkillType.Bows) : IsRangerWeapon(item);
                default:
                    return false;
            }
        }

        /// <summary>Broad class-kit test used before Current Calling is chosen.</summary>
        public static bool FitsClassProfile(PlayerClass cls, ItemDrop.ItemData item)
        {
            // Berserker and Einherjar share the melee test here, Guardian needs only a shield, and
            // classes without an arm fit nothing.
            if (item == null || item.m_shared == null)
            {
                return false;
            }
            switch (cls)
            {
                case PlayerClass.Mage:
                    return IsMageCatalyst(item);
                case PlayerClass.Necromancer:
                    return IsNecromancerCatalyst(item);
                case PlayerClass.Druid:
                    return IsDruidTool(item);
                case PlayerClass.Berserker:
                case PlayerClass.Einherjar:
                    return IsMelee(item);
                case PlayerClass.Guardian:
                    return IsShield(item);
                case PlayerClass.Ranger:
                    return IsRangerWeapon(item);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Weapon tests mostly read the right hand only, while shields, catalysts and ranged
        /// weapons may sit in either hand; for example Einherjar branch 2 passes with a spear in
        /// the right hand alone, but a one-handed sword there also needs a shield.
        /// </summary>
        private static bool EvaluateBranchProfile(
            PlayerClass cls, int branch, int sub, ItemDrop.ItemData right, ItemDrop.ItemData left, out string requirement)
        {
            requirement = string.Empty;
            switch (cls)
            {
                case PlayerClass.Mage:
                    requirement = Loc.T("ui.equip.magestaff", "Requires a Mage staff or arcane focus");
                    return IsMageCatalyst(right) || IsMageCatalyst(left);
                case PlayerClass.Necromancer:
                    requirement = Loc.T("ui.equip.necrostaff", "Requires a Blood Magic staff or necromantic focus");
                    return IsNecromancerCatalyst(right) || IsNecromancerCatalyst(left);
                case PlayerClass.Berserker:
                    if (branch == 0)
                    {
                        requirement = Loc.T("ui.equip.twohanded", "Requires a two-handed melee weapon");
                        return IsTwoHandedMelee(right);
                    }
                    if (branch == 1)
                    {
                        requirement = Loc.T("ui.equip.rending", "Requires a melee sword, axe or knife");
                        return IsRendingWeapon(right);
                    }
                    requirement = Loc.T("ui.equip.spear", "Requires a spear or polearm");
                    return IsHuntingWeapon(right);
                case PlayerClass.Druid:
                    requirement = Loc.T("ui.equip.druid", "Requires a Druid focus, claws or empty hands");
                    // Calling Druids also pass with both hands empty; branch 0 never gets here
                    // because both callers route it elsewhere first.
                    return IsDruidTool(right) || IsDruidTool(left) || IsBarehanded(right, left);
                case PlayerClass.Einherjar:
                    if (branch == 1)
                    {
                        requirement = Loc.T("ui.equip.spear", "Requires a spear or polearm");
                        return IsHuntingWeapon(right);
                    }
                    if (branch == 2)
                    {
                        requirement = Loc.T("ui.equip.spearorshield", "Requires a spear, or a melee weapon with a shield");
                        return IsHuntingWeapon(right) || (IsOneHandedMelee(right) && HasShield(right, left));
                    }
                    requirement = Loc.T("ui.equip.melee", "Requires a melee weapon");
                    return IsMelee(right);
                case PlayerClass.Guardian:
                    if (branch == 1)
                    {
                        requirement = Loc.T("ui.equip.maceshield", "Requires a one-handed mace and shield");
                        // Clubs skill without a two-handed item type is the one-handed mace test.
                        return IsSkill(right, Skills.SkillType.Clubs) && !IsTwoHanded(right) && HasShield(right, left);
                    }
                    requirement = branch == 2
                        ? Loc.T("ui.equip.onehandedshield", "Requires a one-handed melee weapon and shield")
                        : Loc.T("ui.equip.shield", "Requires a shield");
                    return branch == 2 ? IsOneHandedMelee(right) && HasShield(right, left) : HasShield(right, left);
                case PlayerClass.Ranger:
                    // A branch 0 sub-spec outside 0 and 1 falls through both sub tests and the
                    // branch 1 test to the last rule, accepting a bow or crossbow.
                    if (branch == 0 && sub == 0)
                    {
                        requirement = Loc.T("ui.equip.bow", "Requires a bow");
                        return HasSkill(right, left, Skills.SkillType.Bows);
                    }
                    if (branch == 0 && sub == 1)
                    {
                        requirement = Loc.T("ui.equip.crossbow", "Requires a crossbow");
                        return HasSkill(right, left, Skills.SkillType.Crossbows);
                    }
                    if (branch == 1)
                    {
                        requirement = Loc.T("ui.equip.bow", "Requires a bow");
                        return HasSkill(right, left, Skills.SkillType.Bows);
                    }
                    requirement = Loc.T("ui.equip.bowcrossbow", "Requires a bow or crossbow");
                    return HasRangerWeapon(right, left);
            }
            // Classes with no arm, such as None, have no calling rule and pass with an empty
            // requirement.
            return true;
        }

        /// <summary>True for melee skills covered by the Stamina Shield Ward.</summary>
        public static bool IsMeleeSkill(Skills.SkillType skill)
        {
            // Unarmed counts as melee, so an Unarmed-skill item in the right hand meets the
            // Berserker and Einherjar melee rules.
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

        /// <summary>True for the hunting skills covered by a Beastmaster and Skald.</summary>
        public static bool IsHuntingSkill(Skills.SkillType skill)
        {
            // Both skills are also in IsMeleeSkill, so a spear or polearm meets plain melee rules
            // too.
            return skill == Skills.SkillType.Spears || skill == Skills.SkillType.Polearms;
        }

        private static bool CanUseWildShapeAbility(
            Player player, SpellDef spell, ItemDrop.ItemData right, ItemDrop.ItemData left, out string requirement)
        {
            requirement = string.Empty;
            // The current form decides every case below, together with the raw spell name, so an
            // ability whose name is not listed falls to the default rule.
            WildForm form = ShapeshiftSystem.LocalForm(player);
            switch (spell.RawName)
            {
                case "Savage Pounce":
                case "Savage Rend":
                case "Blood Moon":
                    requirement = Loc.T("ui.equip.wolfform", "Requires Wolf Form");
                    // Wolf abilities pass only in Wolf Form; in human shape or Bear Form they fail
                    // with this text.
                    return form == WildForm.Wolf;
                case "Maul":
                case "Thunderous Roar":
                case "Feral Charge":
                    requirement = Loc.T("ui.equip.bearform", "Requires Bear Form");
                    return form == WildForm.Bear;
                case "Raven Form":
                case "Wolf Form":
                case "Bear Form":
                    // Shifting spells need prepared hands only from human shape; once in any form
                    // they pass with an empty requirement, so changing or leaving a form is never
                    // held back by gear.
                    if (form == WildForm.None)
                    {
                        requirement = Loc.T("ui.equip.druidhands", "Requires empty hands, claws or a Druid focus");
                        return IsBarehanded(right, left) || IsDruidTool(right) || IsDruidTool(left);
                    }
                    return true;
                default:
                    requirement = Loc.T("ui.equip.druidorform", "Requires empty hands, claws, a Druid focus or animal form");
                    // Any other ability passes in any animal form, or in human shape with empty
                    // hands, claws or a Druid focus.
                    return form != WildForm.None || IsBarehanded(right, left) || IsDruidTool(right) || IsDruidTool(left);
            }
        }

        /// <summary>
        /// Class-wide rules independent of calling; each arm sets the text before testing the
        /// hands, which CallingRequirement relies on when it passes null hands.
        /// </summary>
        private static bool ValidateClassEquipment(PlayerClass cls, ItemDrop.ItemData right, ItemDrop.ItemData left, out string requirement)
        {
            switch (cls)
            {
                case PlayerClass.Mage:
                    requirement = Loc.T("ui.equip.magestaff", "Requires a Mage staff or arcane focus");
                    return IsMageCatalyst(right) || IsMageCatalyst(left);
                case PlayerClass.Necromancer:
                    requirement = Loc.T("ui.equip.necrostaff", "Requires a Blood Magic staff or necromantic focus");
                    return IsNecromancerCatalyst(right) || IsNecromancerCatalyst(left);
                case PlayerClass.Druid:
                    requirement = Loc.T("ui.equip.druid", "Requires a Druid focus, claws or empty hands");
                    return IsBarehanded(right, left) || IsDruidTool(right) || IsDruidTool(left);
                case PlayerClass.Berserker:
                case PlayerClass.Einherjar:
                    requirement = Loc.T("ui.equip.melee", "Requires a melee weapon");
                    // Only the right hand is tested, so a melee item in the left hand does not
                    // count.
                    return IsMelee(right);
                case PlayerClass.Guardian:
                    requirement = "Requires a shield";
                    return HasShield(right, left);
                case PlayerClass.Ranger:
                    requirement = Loc.T("ui.equip.bowcrossbow", "Requires a bow or crossbow");
                    return HasRangerWeapon(right, left);
            }
            requirement = string.Empty;
            return true;
        }

        private static bool IsMageCatalyst(ItemDrop.ItemData item)
        {
            // Any ElementalMagic item counts as a Mage catalyst, unregistered staffs included,
            // except registered Druid catalysts that share the skill; Living Sprout is
            // ElementalMagic yet fails here.
            return item != null && (IsRegisteredCatalyst(item, PlayerClass.Mage, MageCatalysts) ||
                (item.m_shared.m_skillType == Skills.SkillType.ElementalMagic && !IsRegisteredCatalyst(item, PlayerClass.Druid, DruidCatalysts)));
        }

        private static bool IsNecromancerCatalyst(ItemDrop.ItemData item)
        {
            // Any BloodMagic item counts, registered or not.
            return item != null && (IsRegisteredCatalyst(item, PlayerClass.Necromancer, NecromancerCatalysts) ||
                item.m_shared.m_skillType == Skills.SkillType.BloodMagic);
        }

        private static bool IsDruidCatalyst(ItemDrop.ItemData item)
        {
            // PrefabName returns empty for null, so this call runs before the null test without
            // throwing.
            string prefab = PrefabName(item);
            // Besides registered Druid catalysts, only the prefab named StaffGreenRoots qualifies.
            return item != null && (IsRegisteredCatalyst(item, PlayerClass.Druid, DruidCatalysts) ||
                string.Equals(prefab, "StaffGreenRoots", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsDruidTool(ItemDrop.ItemData item)
        {
            // Unarmed-skill items, the claws of the requirement texts, count as Druid tools
            // alongside catalysts.
            return IsDruidCatalyst(item) || IsSkill(item, Skills.SkillType.Unarmed);
        }

        private static bool IsBarehanded(ItemDrop.ItemData right, ItemDrop.ItemData left)
        {
            // No primary weapon and no shield/catalyst off-hand.
            return right == null && left == null;
        }

        /// <summary>
        /// Two stages: the stripped prefab name against the class's registered set, then the
        /// display name against catalyst definitions of that class.
        /// </summary>
        private static bool IsRegisteredCatalyst(ItemDrop.ItemData item, PlayerClass cls, HashSet<string> registeredPrefabs)
        {
            if (item == null)
            {
                return false;
            }

            string prefab = PrefabName(item);
            if (!string.IsNullOrEmpty(prefab) && registeredPrefabs.Contains(prefab))
            {
                return true;
            }

            // Display-name fallback for already-crafted catalysts.
            string itemName = item.m_shared != null ? item.m_shared.m_name : string.Empty;
            if (string.IsNullOrEmpty(itemName))
            {
                return false;
            }
            foreach (CatalystDef catalyst in Catalysts)
            {
                // The class filter keeps, for example, a Necromancer catalyst's name from passing
                // a Mage test.
                if (catalyst.Class == cls && string.Equals(itemName, catalyst.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsTwoHandedMelee(ItemDrop.ItemData item)
        {
            // Needs both a two-handed item type and a melee skill, so a two-handed item with a
            // non-melee skill fails.
            return item != null && IsTwoHanded(item) && IsMelee(item);
        }

        private static bool IsRendingWeapon(ItemDrop.ItemData item)
        {
            return IsSkill(item, Skills.SkillType.Swords) ||
                IsSkill(item, Skills.SkillType.Axes) ||
                IsSkill(item, Skills.SkillType.Knives);
        }

        private static bool IsHuntingWeapon(ItemDrop.ItemData item)
        {
            return item != null && IsHuntingSkill(item.m_shared.m_skillType);
        }

        private static bool IsRangerWeapon(ItemDrop.ItemData item)
        {
            return IsSkill(item, Skills.SkillType.Bows) || IsSkill(item, Skills.SkillType.Crossbows);
        }

        private static bool HasRangerWeapon(ItemDrop.ItemData right, ItemDrop.ItemData left)
        {
            return IsRangerWeapon(right) || IsRangerWeapon(left);
        }

        private static bool HasSkill(ItemDrop.ItemData right, ItemDrop.ItemData left, Skills.SkillType skill)
        {
            return IsSkill(right, skill) || IsSkill(left, skill);
        }

        private static bool IsMelee(ItemDrop.ItemData item)
        {
            return item != null && IsMeleeSkill(item.m_shared.m_skillType);
        }

        private static bool IsOneHandedMelee(ItemDrop.ItemData item)
        {
            return IsMelee(item) && !IsTwoHanded(item);
        }

        private static bool IsTwoHanded(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return false;
            }
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            // Either two-handed item type counts.
            return type == ItemDrop.ItemData.ItemType.TwoHandedWeapon ||
                   type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
        }

        private static bool IsSkill(ItemDrop.ItemData item, Skills.SkillType skill)
        {
            return item != null && item.m_shared.m_skillType == skill;
        }

        private static bool HasShield(ItemDrop.ItemData right, ItemDrop.ItemData left)
        {
            return IsShield(right) || IsShield(left);
        }

        private static bool IsShield(ItemDrop.ItemData item)
        {
            return item != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield;
        }

        private static string PrefabName(ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null)
            {
                return string.Empty;
            }
            // Removes the (Clone) suffix Unity gives instantiated objects, so
            // WotG_EmberwoodWand(Clone) becomes WotG_EmberwoodWand and matches the registered set.
            return item.m_dropPrefab.name.Replace("(Clone)", string.Empty);
        }

        private static void RegisterItems()
        {
            if (_registered)
            {
                return;
            }
            _registered = true;
            int catalystCount = 0;
            int foodCount = 0;

            // Items are registered in table order, which matters because the pool is derived from
            // the index.
            for (int index = 0; index < Catalysts.Length; index++)
            {
                CatalystDef def = Catalysts[index];
                // Each item is wrapped separately so one failure is logged and the rest still
                // register; the counters report only successes.
                try
                {
                    // Each tier holds one Mage, one Necromancer and one Druid entry, so index / 3
                    // is the tier: index 7, Bloodroot Scepter, gives 7 / 3 = 2 and a pool of 20.
                    // Mathf.Min keeps any index past 14 on the last tier.
                    AddCatalyst(def, PoolByTier[Mathf.Min(index / 3, PoolByTier.Length - 1)]);
                    catalystCount++;
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format(
                        "Could not register magic catalyst {0} ({1}): {2}", def.Name, def.Prefab, e));
                }
            }

            foreach (FoodDef def in Foods)
            {
                try
                {
                    AddFood(def);
                    foodCount++;
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format(
                        "Could not register Eitr food {0} ({1}): {2}", def.Name, def.Prefab, e));
                }
            }

            // Together with _registered this makes registration run once.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterItems;
            Logger.LogInfo(
                string.Format("Registered {0}/{1} pre-Mistlands magic catalysts and ",
                    catalystCount, Catalysts.Length) +
                string.Format("{0}/{1} Eitr foods.", foodCount, Foods.Length));
        }

        private static void AddCatalyst(CatalystDef def, float pool)
        {
            // The pool line is appended with no decimals; Frostglass Staff, for example, ends with
            // Grants +25 Eitr while wielded.
            string description = string.Format(
                "{0}\n\nGrants +{1:0} Eitr while wielded.",
                def.Description, pool);
            ItemConfig config = NewConfig(
                def.Name, description, def.Station, def.StationLevel, def.Requirements);
            CustomItem item = new CustomItem(def.Prefab, def.Clone, config);
            // Values written into the shared data after the CustomItem is built replace those
            // carried over from the cloned vanilla prefab.
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;

            shared.m_name = def.Name;
            shared.m_description = description;
            // Keyed by the display name set just above, which is what FocusPool reads from
            // equipped items; two definitions with one Name would share one entry, the later
            // winning.
            CatalystPools[def.Name] = pool;
            shared.m_skillType = def.Skill;
            shared.m_maxQuality = 4;
            // Durability grows with damage: a Tier III catalyst at 32 gets 132, plus 50 for each
            // quality level up to quality 4.
            shared.m_maxDurability = 100f + def.Damage;
            shared.m_durabilityPerLevel = 50f;
            shared.m_damages = CatalystDamage(def.Class, def.Damage);
            // A catalyst attack costs Eitr alone, never Stamina.
            shared.m_attack.m_attackStamina = 0f;
            shared.m_attack.m_attackEitr = def.EitrCost;
            TintPrefab(item.ItemPrefab, def.Tint);
            // Mage items are decorated as catalyst, Necromancer and Druid items as focus, each
            // with its tint.
            ClassEquipment.Decorate(item, def.Class, def.Class == PlayerClass.Mage
                ? "catalyst"
                : "focus", def.Tint);

            ItemManager.Instance.AddItem(item);
            // The prefab enters its class set only after AddItem returns without throwing.
            switch (def.Class)
            {
                case PlayerClass.Mage:
                    MageCatalysts.Add(def.Prefab);
                    break;
                case PlayerClass.Necromancer:
                    NecromancerCatalysts.Add(def.Prefab);
                    break;
                case PlayerClass.Druid:
                    DruidCatalysts.Add(def.Prefab);
                    break;
            }
        }

        private static void AddFood(FoodDef def)
        {
            ItemConfig config = NewConfig(
                def.Name, def.Description, def.Station, def.StationLevel, def.Requirements);
            CustomItem item = new CustomItem(def.Prefab, def.Clone, config);
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;

            shared.m_name = def.Name;
            shared.m_description = def.Description;
            // Health, Stamina and Eitr are copied straight from the definition; regeneration and
            // stack size are the same for every food.
            shared.m_food = def.Health;
            shared.m_foodStamina = def.Stamina;
            shared.m_foodEitr = def.Eitr;
            shared.m_foodBurnTime = def.Duration;
            shared.m_foodRegen = 1f;
            shared.m_maxStackSize = 20;

            ItemManager.Instance.AddItem(item);
        }

        private static ItemConfig NewConfig(
            string name, string description, string station, int stationLevel, Requirement[] requirements)
        {
            ItemConfig config = new ItemConfig();
            config.Name = name;
            config.Description = description;
            // The item is crafted and repaired at the same station, and MinStationLevel is the
            // tier gate, such as forge 3 for Tier IV catalysts.
            config.CraftingStation = station;
            config.RepairStation = station;
            config.MinStationLevel = stationLevel;
            config.Amount = 1;
            // An empty array gives a recipe with no ingredients; each entry passes its PerLevel
            // amount for quality upgrades.
            foreach (Requirement req in requirements)
            {
                config.AddRequirement(req.Item, req.Amount, req.PerLevel);
            }
            return config;
        }

        private static HitData.DamageTypes CatalystDamage(PlayerClass cls, float total)
        {
            // Starts from zero damage, so any class without an arm gets none. Worked split: a Tier
            // IV Druid staff at 45 deals 24.75 pierce and 20.25 poison, a Necromancer one 20.25
            // poison and 24.75 spirit.
            HitData.DamageTypes damage = new HitData.DamageTypes();
            switch (cls)
            {
                case PlayerClass.Mage:
                    damage.m_fire = total;
                    break;
                case PlayerClass.Necromancer:
                    damage.m_poison = total * 0.45f;
                    damage.m_spirit = total * 0.55f;
                    break;
                case PlayerClass.Druid:
                    damage.m_pierce = total * 0.55f;
                    damage.m_poison = total * 0.45f;
                    break;
            }
            return damage;
        }

        // Multiplies the tint into every material the prefab already has.
        private static void TintPrefab(GameObject prefab, Color tint)
        {
            if (prefab == null)
            {
                return;
            }
            // Includes inactive children; materials without a _Color property are left unchanged
            // and alpha is kept from the original.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.materials)
                {
                    if (material != null && material.HasProperty("_Color"))
                    {
                        Color original = material.color;
                        material.color = new Color(
                            original.r * tint.r, original.g * tint.g, original.b * tint.b, original.a);
                    }
                }
            }
        }

        /// <summary>
        /// Runs before SetMaxEitr and raises the requested maximum in place; the bonus is read on
        /// every call, so a change of class, level, calling or held focus applies at the next
        /// SetMaxEitr.
        /// </summary>
        private static void SetMaxEitrPrefix(Player __instance, ref float eitr)
        {
            eitr += BaseEitrBonus(__instance);
        }

        private static void LoadPostfix(Player __instance)
        {
            if (__instance == null)
            {
                return;
            }
            try
            {
                // Recomputes the food Eitr total after loading and feeds it back through
                // SetMaxEitr, which passes the prefix again and adds the reserve on top.
                __instance.GetTotalFoodValue(out _, out _, out float eitr);
                __instance.SetMaxEitr(eitr, false);
            }
            catch (Exception e)
            {
                // Logged as a warning so the load itself still completes.
                Logger.LogWarning(string.Format("Could not rebuild the Eitr pool after loading: {0}", e));
            }
        }

        // -----------------------------------------------------------------
        // Definitions
        // -----------------------------------------------------------------

        private static CatalystDef Catalyst(
            string id, string clone, string name, string description,
            PlayerClass cls, string station, int stationLevel, float damage,
            float eitrCost, Skills.SkillType skill, Color tint, params Requirement[] requirements)
        {
            // The id gets the shared prefix to become the prefab name, while Name stays the
            // display name later used as the pool key.
            return new CatalystDef
            {
                Prefab = Prefix + id, Clone = clone, Name = name, Description = description,
                Class = cls, Station = station, StationLevel = stationLevel, Damage = damage,
                EitrCost = eitrCost, Skill = skill, Tint = tint, Requirements = requirements
            };
        }

        private static FoodDef Food(
            string id, string clone, string name, string description, string station, int stationLevel,
            float health, float stamina, float eitr, float duration, params Requirement[] requirements)
        {
            return new FoodDef
            {
                Prefab = Prefix + id, Clone = clone, Name = name, Description = description,
                Station = station, StationLevel = stationLevel, Health = health, Stamina = stamina,
                Eitr = eitr, Duration = duration, Requirements = requirements
            };
        }

        /// <summary>
        /// perLevel defaults to 0, which every food ingredient uses.
        /// </summary>
        private static Requirement Req(string item, int amount, int perLevel = 0)
        {
            return new Requirement(item, amount, perLevel);
        }

        /// <summary>
        /// Order matters: RegisterItems reads the pool from position in groups of three, so entries
        /// must stay grouped by tier. Arguments run id, cloned prefab, name, description, class,
        /// station, station level, damage, Eitr cost per attack, skill, tint, then ingredients.
        /// </summary>
        private static readonly CatalystDef[] Catalysts = {
            // Tier I: workbench 1 (+10 Eitr)
            Catalyst("EmberwoodWand", "StaffFireball", "Emberwood Wand", "A first arcane conduit. Its spark is modest, but it answers a trained Mage.", PlayerClass.Mage, "piece_workbench", 1, 12f, 8f, Skills.SkillType.ElementalMagic, new Color(1f, 0.58f, 0.25f), Req("Wood", 8, 4), Req("Resin", 4, 2), Req("Dandelion", 2, 1)),
            Catalyst("GraveboneFetish", "StaffFireball", "Gravebone Fetish", "Bone, resin and whispered intent bind this crude necromantic focus.", PlayerClass.Necromancer, "piece_workbench", 1, 12f, 8f, Skills.SkillType.BloodMagic, new Color(.45f, .65f, .45f), Req("Wood", 6, 3), Req("BoneFragments", 8, 4), Req("Dandelion", 2, 1)),
            Catalyst("LivingSprout", "StaffFireball", "Living Sprout", "A living branch that carries the faint pulse of the wild.", PlayerClass.Druid, "piece_workbench", 1, 12f, 8f, Skills.SkillType.ElementalMagic, new Color(.45f, .78f, .38f), Req("Wood", 8, 4), Req("DeerHide", 2, 1), Req("Dandelion", 4, 2)),
            // Tier II: forge 1 (+15 Eitr)
            Catalyst("CorewoodStaff", "StaffClusterbomb", "Corewood Staff", "Core wood and a Surtling core hold a stronger elemental charge.", PlayerClass.Mage, "forge", 1, 20f, 10f, Skills.SkillType.ElementalMagic, new Color(.95f, .52f, .22f), Req("RoundLog", 10, 2), Req("SurtlingCore", 2, 1), Req("GreydwarfEye", 6, 3)),
            Catalyst("AncientBoneCrook", "StaffFireball", "Ancient Bone Crook", "An ancient seed murmurs through a crook reinforced with the dead.", PlayerClass.Necromancer, "forge", 1, 20f, 10f, Skills.SkillType.BloodMagic, new Color(.38f, .58f, .42f), Req("RoundLog", 10, 2), Req("BoneFragments", 12, 2), Req("AncientSeed", 1, 0)),
            Catalyst("ElderbarkBranch", "StaffFireball", "Elderbark Branch", "A branch awakened by the eyes and seeds of the Black Forest.", PlayerClass.Druid, "forge", 1, 20f, 10f, Skills.SkillType.ElementalMagic, new Color(.4f, .72f, .32f), Req("RoundLog", 12, 2), Req("GreydwarfEye", 6, 3), Req("AncientSeed", 1, 0)),
            // Tier III: forge 2 (+20 Eitr)
            Catalyst("GuckboundConduit", "StaffClusterbomb", "Guckbound Conduit", "Iron veins carry volatile swamp-light through an elder-bark shaft.", PlayerClass.Mage, "forge", 2, 32f, 12f, Skills.SkillType.ElementalMagic, new Color(.62f, .78f, .22f), Req("ElderBark", 12, 2), Req("Iron", 6, 2), Req("Guck", 8, 4)),
            Catalyst("BloodrootScepter", "StaffFireball", "Bloodroot Scepter", "Blood and withered bone feed the patient hunger inside this scepter.", PlayerClass.Necromancer, "forge", 2, 32f, 12f, Skills.SkillType.BloodMagic, new Color(.48f, .18f, .18f), Req("ElderBark", 10, 2), Req("WitheredBone", 4, 1), Req("Bloodbag", 6, 3)),
            Catalyst("RootboundCrook", "StaffFireball", "Rootbound Crook", "Ancient root and guck knot together into a stubborn natural focus.", PlayerClass.Druid, "forge", 2, 32f, 12f, Skills.SkillType.ElementalMagic, new Color(.32f, .68f, .28f), Req("ElderBark", 12, 2), Req("Root", 6, 1), Req("Guck", 6, 3)),
            // Tier IV: forge 3 (+25 Eitr)
            Catalyst("FrostglassStaff", "StaffIceShards", "Frostglass Staff", "Silver-bound crystal shapes raw Eitr into a precise frozen edge.", PlayerClass.Mage, "forge", 3, 45f, 14f, Skills.SkillType.ElementalMagic, new Color(.52f, .78f, 1f), Req("Silver", 12, 3), Req("Crystal", 8, 2), Req("FreezeGland", 4, 2)),
            Catalyst("WraithLantern", "StaffIceShards", "Wraith Lantern", "A silver cage gives a dead mountain wind somewhere to linger.", PlayerClass.Necromancer, "forge", 3, 45f, 14f, Skills.SkillType.BloodMagic, new Color(.48f, .7f, .78f), Req("Silver", 8, 2), Req("Crystal", 6, 2), Req("TrophyWraith", 1, 0)),
            Catalyst("StormpineStaff", "StaffIceShards", "Stormpine Staff", "A mountain focus tempered with silver, fang and frozen breath.", PlayerClass.Druid, "forge", 3, 45f, 14f, Skills.SkillType.ElementalMagic, new Color(.5f, .72f, .58f), Req("FineWood", 12, 2), Req("Silver", 8, 2), Req("WolfFang", 6, 3)),
            // Tier V: forge 4 (+30 Eitr)
            Catalyst("BlackmetalArcanum", "StaffLightning", "Blackmetal Arcanum", "A disciplined black-metal focus built to survive violent arcane discharge.", PlayerClass.Mage, "forge", 4, 60f, 16f, Skills.SkillType.ElementalMagic, new Color(.62f, .82f, .86f), Req("BlackMetal", 12, 3), Req("LinenThread", 10, 2), Req("Needle", 6, 3)),
            Catalyst("DeathboundReliquary", "StaffLightning", "Deathbound Reliquary", "Black metal, blood and linen imprison a chorus that should be silent.", PlayerClass.Necromancer, "forge", 4, 60f, 16f, Skills.SkillType.BloodMagic, new Color(.42f, .62f, .48f), Req("BlackMetal", 10, 3), Req("LinenThread", 8, 2), Req("Bloodbag", 8, 4)),
            Catalyst("SunrootStaff", "StaffLightning", "Sunroot Staff", "Sun-dried fine wood and living fibre conduct the fierce light of the plains.", PlayerClass.Druid, "forge", 4, 60f, 16f, Skills.SkillType.ElementalMagic, new Color(.72f, .78f, .32f), Req("FineWood", 16, 3), Req("LinenThread", 10, 2), Req("Cloudberry", 12, 6)),
        };

        /// <summary>
        /// Arguments run id, cloned prefab, name, description, station, station level, health,
        /// stamina, Eitr, duration, then ingredients; Eitr rises 15, 25, 35, 45, 55 over cauldron
        /// levels 1, 1, 2, 3, 4.
        /// </summary>
        private static readonly FoodDef[] Foods = {
            Food("DewKissedBerries", "Raspberry", "Dew-Kissed Berries", "Berries, honey and meadow dew awaken a small reserve of Eitr.", "piece_cauldron", 1, 12f, 8f, 15f, 900f, Req("Raspberry", 3), Req("Honey", 2), Req("Dandelion", 2)),
            Food("SeersJam", "QueensJam", "Seer's Jam", "Greydwarf eyes lend this dark forest preserve an unsettling clarity.", "piece_cauldron", 1, 18f, 10f, 25f, 1200f, Req("Blueberries", 4), Req("Raspberry", 2), Req("GreydwarfEye", 2)),
            Food("GuckrootStew", "TurnipStew", "Guckroot Stew", "A bitter swamp stew whose green shimmer is best left unexplained.", "piece_cauldron", 2, 22f, 11f, 35f, 1200f, Req("Turnip", 2), Req("Guck", 2), Req("Thistle", 2)),
            Food("FrostmindCream", "Eyescream", "Frostmind Cream", "A freezing dessert that leaves the mind painfully clear.", "piece_cauldron", 3, 26f, 12f, 45f, 1500f, Req("FreezeGland", 2), Req("Honey", 2), Req("GreydwarfEye", 2)),
            Food("CloudberryInsightPudding", "BloodPudding", "Cloudberry Insight Pudding", "A rich plains pudding that carries a bright current of Eitr.", "piece_cauldron", 4, 30f, 14f, 55f, 1500f, Req("Cloudberry", 6), Req("BarleyFlour", 4), Req("Bloodbag", 2)),
        };
    }
}
