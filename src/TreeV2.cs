/*
 * Stores and spends talent ranks for the V2 talent model, kept in the player's custom data as one
 * "id:rank;..." string under Key. GetRanks parses that string and caches the last parse; every
 * change copies the ranks, edits the copy and writes it back through SaveRanks, which clears the
 * cache. Two point models exist side by side. Classes known to BranchSystem use a single tree
 * whose budget equals the level, while classes in Defs split the level between a class tree and a
 * chosen spec tree. The CanLearn checks gate the Learn calls, and MigrateIfNeeded resets or drops
 * outdated data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// None means no spec was chosen: SpecTree returns null and SpecPointsAvailable returns 0 for
    /// it.
    /// </summary>
    public enum ClassSpec
    {
        None,
        Classic,
        Alternative
    }

    public static class TreeV2
    {
        // Custom-data key holding "nodeId:pointsSpent;..." for the V2 classes;
        // legacy trees used the cdv_talents key.
        public const string Key = "cdv_talents2";

        /// <summary>
        /// Points that must already be spent in the same tree for each row of the target node. A
        /// row-2 node needs 2*3 = 6 points in a branch tree, and 2*4 = 8 in a sub-tree.
        /// </summary>
        public const int BranchGatePerRow = 3;
        public const int SubGatePerRow = 4;

        // Active gates which classes route through the V2 panel.
        public static readonly HashSet<PlayerClass> Active = new HashSet<PlayerClass>
        {
            PlayerClass.Guardian, PlayerClass.Druid, PlayerClass.Necromancer, PlayerClass.Mage, PlayerClass.Berserker, PlayerClass.Einherjar, PlayerClass.Ranger
        };

        /// <summary>
        /// A class counts as V2 only when it is in Active and either has an entry here or is known
        /// to BranchSystem.
        /// </summary>
        public static readonly Dictionary<PlayerClass, TreeSetV2> Defs
            = new Dictionary<PlayerClass, TreeSetV2>();

        public static bool IsV2(PlayerClass cls)
        {
            return Active.Contains(cls) && (Defs.ContainsKey(cls) || BranchSystem.Has(cls));
        }

        /// <summary>
        /// A class present both here and in BranchSystem counts as single-tree, and FindDef and
        /// HasCapstone also give BranchSystem precedence.
        /// </summary>
        public static bool IsSingle(PlayerClass cls)
        {
            return Active.Contains(cls) && BranchSystem.Has(cls);
        }

        public static TalentNode FindDef(PlayerClass cls, string id)
        {
            // Without branch data, the class tree is searched first, then the classic and
            // alternative spec trees. The first node with a matching Id wins, or the result is
            // null.
            if (BranchSystem.Has(cls))
            {
                return BranchSystem.FindDef(cls, id);
            }

            TreeSetV2 set;
            if (!Defs.TryGetValue(cls, out set))
            {
                return null;
            }

            return set.ClassTree.FirstOrDefault(node => node.Id == id)
                ?? set.ClassicSpecTree.FirstOrDefault(node => node.Id == id)
                ?? set.AlternativeSpecTree.FirstOrDefault(node => node.Id == id);
        }

        /// <summary>
        /// Returns null for a class without Defs or a player without a spec; SpentIn treats a null
        /// tree as zero points spent.
        /// </summary>
        public static TalentNode[] SpecTree(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);
            TreeSetV2 set;
            if (!Defs.TryGetValue(cls, out set))
            {
                return null;
            }

            switch (SpecSystem.GetSpec(player))
            {
                case ClassSpec.Classic:
                    return set.ClassicSpecTree;
                case ClassSpec.Alternative:
                    return set.AlternativeSpecTree;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The cache is keyed by the exact raw string, and the cached dictionary itself is
        /// returned. This is why every writer copies the result before editing it.
        /// </summary>
        private static string _cachedRaw;
        private static Dictionary<string, int> _cachedRanks = new Dictionary<string, int>();

        public static Dictionary<string, int> GetRanks(Player player)
        {
            string raw;
            if (player == null || player.m_customData == null
                || !player.m_customData.TryGetValue(Key, out raw) || string.IsNullOrEmpty(raw))
            {
                // Missing or empty data yields a fresh empty dictionary and leaves the cache
                // untouched.
                return new Dictionary<string, int>();
            }

            if (raw == _cachedRaw)
            {
                return _cachedRanks;
            }

            Dictionary<string, int> parsed = new Dictionary<string, int>();
            // Parsing is lenient. Pairs without exactly two parts, non-numeric ranks and ranks of
            // zero or below are skipped, and a repeated id keeps its last rank. For example,
            // "a:2;b:x;c:0;a:3" gives {a:3}.
            foreach (string pair in raw.Split(';'))
            {
                string[] parts = pair.Split(':');
                int rank;
                if (parts.Length == 2 && int.TryParse(parts[1], out rank) && rank > 0)
                {
                    parsed[parts[0]] = rank;
                }
            }

            _cachedRaw = raw;
            _cachedRanks = parsed;
            return parsed;
        }

        public static int StoredRank(Player player, string id)
        {
            int rank;
            return GetRanks(player).TryGetValue(id, out rank) ? rank : 0;
        }

        private static void SaveRanks(Player player, Dictionary<string, int> ranks)
        {
            // Zero ranks are dropped, and an empty result removes the key entirely. Clearing
            // _cachedRaw makes the next GetRanks reparse.
            string raw = string.Join(";", ranks.Where(kv => kv.Value > 0)
                .Select(kv => string.Format("{0}:{1}", kv.Key, kv.Value)));
            if (string.IsNullOrEmpty(raw))
            {
                player.m_customData.Remove(Key);
            }
            else
            {
                player.m_customData[Key] = raw;
            }
            _cachedRaw = null;
        }

        // The class tree gets ceil(L/2) points, the spec tree floor(L/2).
        public static int ClassPointsTotal(Player player)
        {
            // Example: level 7 gives (7+1)/2 = 4 class points and 7/2 = 3 spec points, so for a
            // non-negative level the two pools always add up to the level.
            return (ClassSystem.GetLevel(player) + 1) / 2;
        }

        public static int SpecPointsTotal(Player player)
        {
            return ClassSystem.GetLevel(player) / 2;
        }

        public static int SpentIn(Player player, TalentNode[] tree)
        {
            if (tree == null)
            {
                return 0;
            }

            Dictionary<string, int> ranks = GetRanks(player);
            // Only ids of this tree's nodes are summed; stored ids belonging to other trees are
            // not counted.
            return tree.Sum(node => { int r; return ranks.TryGetValue(node.Id, out r) ? r : 0; });
        }

        public static int ClassPointsAvailable(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);
            TreeSetV2 set;
            if (!Defs.TryGetValue(cls, out set))
            {
                return 0;
            }
            // A class without Defs gets no class points, and Max keeps the result at zero when
            // more ranks are stored than the level allows.
            return Mathf.Max(0, ClassPointsTotal(player) - SpentIn(player, set.ClassTree));
        }

        public static int SpecPointsAvailable(Player player)
        {
            if (SpecSystem.GetSpec(player) == ClassSpec.None)
            {
                return 0;
            }
            return Mathf.Max(0, SpecPointsTotal(player) - SpentIn(player, SpecTree(player)));
        }

        // ---- Single-tree progression ----------------------------------------

        public static int SinglePointsTotal(Player player)
        {
            // Single-tree classes get one point per level, with no class/spec split.
            return ClassSystem.GetLevel(player);
        }

        public static int SingleSpent(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);
            Dictionary<string, int> ranks = GetRanks(player);
            // Only ids BranchSystem lists as valid for the class are charged, so stray stored ids
            // cost nothing.
            return BranchSystem.ValidIds(cls).Sum(delegate(string id) { int r; return ranks.TryGetValue(id, out r) ? r : 0; });
        }

        public static int SinglePointsAvailable(Player player)
        {
            return Mathf.Max(0, SinglePointsTotal(player) - SingleSpent(player));
        }

        /// <summary>
        /// Checks run in order and the first failure sets reason: rank cap, free points, row gate,
        /// then prerequisite. isBranchTree picks the per-row gate.
        /// </summary>
        public static bool CanLearnSingle(Player player, TalentNode node, TalentNode[] tree, bool isBranchTree, out string reason)
        {
            if (StoredRank(player, node.Id) >= node.MaxRanks)
            {
                reason = "Already at max rank";
                return false;
            }
            if (SinglePointsAvailable(player) <= 0)
            {
                reason = "No talent points available";
                return false;
            }

            // The gate counts only points spent in the given tree, so a row-0 node is never gated.
            int needed = node.Row * (isBranchTree ? BranchGatePerRow : SubGatePerRow);
            if (SpentIn(player, tree) < needed)
            {
                reason = string.Format("Requires {0} points spent in this tree", needed);
                return false;
            }

            // One rank in the prerequisite is enough. Its display name is looked up in the given
            // tree and falls back to the raw id when it is not found there.
            if (!string.IsNullOrEmpty(node.Requires) && StoredRank(player, node.Requires) == 0)
            {
                TalentNode req = tree.FirstOrDefault(n => n.Id == node.Requires);
                reason = "Requires: " + (req != null ? req.Name : node.Requires);
                return false;
            }

            reason = null;
            return true;
        }

        public static bool LearnSingle(Player player, TalentNode node, TalentNode[] tree, bool isBranchTree)
        {
            string reason;
            if (!CanLearnSingle(player, node, tree, isBranchTree, out reason))
            {
                return false;
            }
            // Copying leaves the cached dictionary unchanged until SaveRanks replaces the stored
            // string.
            Dictionary<string, int> ranks = new Dictionary<string, int>(GetRanks(player));
            ranks[node.Id] = StoredRank(player, node.Id) + 1;
            SaveRanks(player, ranks);
            return true;
        }

        // One-time transition to the single-tree model: a player with a spec,
        // with ranks but no branch, or with ids outside their branch has all
        // ranks reset.
        public static void MigrateSingleIfNeeded(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);
            if (!IsSingle(cls) || player.m_customData == null)
            {
                return;
            }

            Dictionary<string, int> ranks = GetRanks(player);
            // cdv_spec marks a leftover two-tree spec choice, and a branch below zero means no
            // branch has been picked.
            bool hadSpec = player.m_customData.ContainsKey("cdv_spec");
            bool hadRanks = ranks.Count > 0 && BranchSystem.GetBranch(player) < 0;
            HashSet<string> valid = BranchSystem.ValidIds(cls);
            bool hadOrphans = ranks.Keys.Any(id => !valid.Contains(id));
            if (!hadSpec && !hadRanks && !hadOrphans)
            {
                return;
            }

            // Any one condition wipes every rank, including ranks valid for the branch. Removing
            // the spec key and the ranks leaves none of the three conditions true, so the reset
            // does not repeat.
            player.m_customData.Remove("cdv_spec");
            ResetAll(player);
            player.Message(MessageHud.MessageType.Center, "The gods reforged your path! Open the talent panel (T) and choose your element.");
        }

        // ---- Allocation -----------------------------------------------------

        public static bool CanLearn(Player player, TalentNode node, TalentNode[] tree, bool isClassTree, out string reason)
        {
            if (StoredRank(player, node.Id) >= node.MaxRanks)
            {
                reason = "Already at max rank";
                return false;
            }

            // Points come from the class or spec pool chosen by isClassTree, and a player without
            // a spec has no spec points.
            int available = isClassTree ? ClassPointsAvailable(player) : SpecPointsAvailable(player);
            if (available <= 0)
            {
                reason = isClassTree ? "No class points available" : "No spec points available";
                return false;
            }

            // The gate is fixed at 4 per row, the same as SubGatePerRow, so a row-3 node needs 12
            // points already in this tree.
            int needed = node.Row * 4;
            if (SpentIn(player, tree) < needed)
            {
                reason = string.Format("Requires {0} points spent in this tree", needed);
                return false;
            }

            if (!string.IsNullOrEmpty(node.Requires) && StoredRank(player, node.Requires) == 0)
            {
                TalentNode req = tree.FirstOrDefault(n => n.Id == node.Requires);
                reason = "Requires: " + (req != null ? req.Name : node.Requires);
                return false;
            }

            reason = null;
            return true;
        }

        public static bool Learn(Player player, TalentNode node, TalentNode[] tree, bool isClassTree)
        {
            string reason;
            if (!CanLearn(player, node, tree, isClassTree, out reason))
            {
                return false;
            }

            Dictionary<string, int> ranks = new Dictionary<string, int>(GetRanks(player));
            ranks[node.Id] = StoredRank(player, node.Id) + 1;
            SaveRanks(player, ranks);
            return true;
        }

        // ---- Resets ---------------------------------------------------------

        public static void ResetAll(Player player)
        {
            // Removes the whole rank string, so both point models start again from zero.
            player.m_customData.Remove(Key);
            _cachedRaw = null;
        }

        // Respec only: drops spec-tree ranks, keeps class-tree points.
        public static void ResetSpecTrees(Player player)
        {
            PlayerClass cls = ClassSystem.GetClass(player);
            TreeSetV2 set;
            if (!Defs.TryGetValue(cls, out set))
            {
                return;
            }
            Dictionary<string, int> ranks = new Dictionary<string, int>(GetRanks(player));
            // Both spec trees are cleared whichever spec is active; class-tree ranks stay in the
            // copy and are saved back.
            foreach (TalentNode node in set.ClassicSpecTree.Concat(set.AlternativeSpecTree))
            {
                ranks.Remove(node.Id);
            }
            SaveRanks(player, ranks);
        }

        // ---- Capstones ------------------------------------------------------

        public static bool HasCapstone(Player player)
        {
            // Single-tree classes defer to BranchSystem. Otherwise, a rank in either spec capstone
            // counts.
            PlayerClass cls = ClassSystem.GetClass(player);
            if (BranchSystem.Has(cls))
            {
                return BranchSystem.HasCapstone(player);
            }
            TreeSetV2 set;
            if (!Defs.TryGetValue(cls, out set))
            {
                return false;
            }
            return StoredRank(player, set.ClassicCapstoneId) > 0
                || StoredRank(player, set.AlternativeCapstoneId) > 0;
        }

        public static void MigrateIfNeeded(Player player)
        {
            if (!IsV2(ClassSystem.GetClass(player)) || player.m_customData == null)
            {
                return;
            }

            // The single-tree migration runs before the legacy check, so one call can show both
            // messages.
            MigrateSingleIfNeeded(player);

            if (!player.m_customData.ContainsKey("cdv_talents"))
            {
                return;
            }

            // Legacy cdv_talents ranks are discarded, not converted, and removing the key keeps
            // the message from repeating.
            player.m_customData.Remove("cdv_talents");
            player.Message(MessageHud.MessageType.Center, "The gods reforged your talents! Open the talent panel (T) to spend your points anew.");
        }

        /// <summary>
        /// Hex colours in the #rrggbb form used by Unity rich text.
        /// </summary>
        private const string NotableColor = "#ffd27a";
        private const string CapstoneColor = "#ffdd55";
    }
}
