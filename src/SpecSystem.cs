using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Static description of one calling; Role is a short label only.
    /// </summary>
    public class SpecDef
    {
        public ClassSpec Id;
        public string Name;
        public string Role;        // short label: "Tank", "Recovery", ...
        public string Description;

        public SpecDef(ClassSpec id, string name, string role, string description)
        {
            Id = id;
            Name = name;
            Role = role;
            Description = description;
        }
    }

    /// <summary>
    /// Per-class calling choice, stored per player as cdv_spec.
    /// </summary>
    public static class SpecSystem
    {
        public static readonly Dictionary<PlayerClass, SpecDef[]> Defs = new Dictionary<PlayerClass, SpecDef[]>();
        private const string KeySpec = "cdv_spec";
        /// <summary>Default coin cost of converting your calling to the other path, used when the config value is missing.</summary>
        public const int DefaultChangeCostCoins = 200;
        /// <summary>
        /// Falls back to the default when the config entry is not bound.
        /// </summary>
        public static int ChangeCostCoins => ClassiPlugin.ChangePathCost?.Value ?? DefaultChangeCostCoins;


        public static bool HasSpecs(PlayerClass cls) => Defs.ContainsKey(cls);

        /// <summary>
        /// The player's chosen calling. Classes without a calling choice always report
        /// Classic so their trees stay open.
        /// </summary>
        public static ClassSpec GetSpec(Player player)
        {
            if (player == null)
                return ClassSpec.None;
            if (!HasSpecs(ClassSystem.GetClass(player)))
                return ClassSpec.Classic;
            // Only stored values 1 and 2 count; anything else is treated as no stored calling.
            if (player.m_customData != null &&
                player.m_customData.TryGetValue(KeySpec, out string raw) &&
                int.TryParse(raw, out int v) && (v == 1 || v == 2))
                return (ClassSpec)v;
            // Players without a stored calling keep the Classic path only if they already made a
            // talent choice; otherwise they must see the calling choice.
            return TalentSystem.HasAnyChoice(player) ? ClassSpec.Classic : ClassSpec.None;
        }

        /// <summary>Store the calling and announce it.</summary>
        public static void SetSpec(Player player, ClassSpec spec)
        {
            if (player == null || spec == ClassSpec.None)
                return;
            // Assumes m_customData exists here, unlike GetSpec, which checks it for null.
            player.m_customData[KeySpec] = ((int)spec).ToString();
            var def = GetDef(ClassSystem.GetClass(player), spec);
            if (def != null)
            {
                player.Message(MessageHud.MessageType.Center, Loc.F("ui.branch.becamecalling", "You are now a {0}!", def.Name));
                Effects.TryPlayAt(player.transform.position, "vfx_odin_despawn");
                Effects.TryPlayAt(player.transform.position, "sfx_offering");
            }
        }

        /// <summary>Forget the calling and reset the talent tiers that depend on it.</summary>
        public static void ResetSpec(Player player)
        {
            if (player == null)
                return;
            player.m_customData.Remove(KeySpec);
            // The tiers tied to the calling are reset together with it, so no talent from the old
            // path remains.
            TalentSystem.ResetForkedTiers(player);
        }

        /// <summary>Forget the calling and all branch choices.</summary>
        public static void ClearAll(Player player)
        {
            // Branch choices are cleared here while talent tiers are not, unlike ResetSpec.
            player.m_customData.Remove(KeySpec);
            BranchSystem.ClearChoices(player);
        }

        public static SpecDef GetDef(PlayerClass cls, ClassSpec spec)
        {
            if (!Defs.TryGetValue(cls, out var defs))
                return null;
            foreach (var d in defs)
                if (d.Id == spec) return d;
            return null;
        }

        /// <summary>Human-readable calling name for the HUD/status line.</summary>
        public static string SpecLabel(Player player)
        {
            var cls = ClassSystem.GetClass(player);
            // Classes using branches show the branch label instead of a calling.
            if (BranchSystem.Has(cls))
                return BranchSystem.Label(player);
            if (!HasSpecs(cls))
                return string.Empty;
            var def = GetDef(cls, GetSpec(player));
            return def?.Name ?? string.Empty;
        }

        /// <summary>True when the player follows the alternative calling.</summary>
        public static bool IsAlternative(Player player) => GetSpec(player) == ClassSpec.Alternative;
    }

    public static class SummonPatches
    {
        /// <summary>Summoned beasts are companions, not loot sources: no drops at all on death.</summary>
        private static bool GenerateDropListPrefix(CharacterDrop __instance,
            ref List<KeyValuePair<GameObject, int>> __result)
        {
            var c = __instance != null ? __instance.GetComponent<Character>() : null;
            // Only mod minions and trial echoes lose their drops; every other creature runs the
            // original drop generation.
            if (!Abilities.IsModMinion(c) && !ClassTrialSystem.IsTrialEcho(c)) return true;
            // An empty list rather than null, so callers iterating the drop list keep working.
            __result = new List<KeyValuePair<GameObject, int>>();
            return false;
        }

        /// <summary>Companions fight on the druid's side: any player damage to a
        /// mod minion is cancelled.</summary>
        private static bool CharacterDamagePrefix(Character __instance, HitData hit)
        {
            if (!Abilities.IsModMinion(__instance) || hit == null) return true;
            var attacker = hit.GetAttacker();
            // Damage from non-players or with no known attacker still lands; only player hits on
            // minions are cancelled.
            return attacker == null || !attacker.IsPlayer();
        }

        public static void Apply(Harmony harmony)
        {
            // No parameter types are given, so this lookup relies on Character.Damage having a
            // single overload.
            var dmg = AccessTools.Method(typeof(Character), nameof(Character.Damage));
            if (dmg != null)
                harmony.Patch(dmg, prefix: new HarmonyMethod(typeof(SummonPatches), nameof(CharacterDamagePrefix)));
            var drops = AccessTools.Method(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList));
            if (drops != null)
                harmony.Patch(drops, prefix: new HarmonyMethod(typeof(SummonPatches), nameof(GenerateDropListPrefix)));
        }
    }
}
