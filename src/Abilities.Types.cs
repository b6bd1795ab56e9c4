/*
 * Declares the private nested types that the Abilities partial class uses: ascendant modes and
 * elements, a path that holds an omen tier and a mythic tier (each with a name, flavor, icon and
 * mode) plus one shared element, and a ranger trap kind.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
namespace ObleDor
{
    public static partial class Abilities
    {
        private enum AscendantMode { Burst, Field, Ward, Drain, Companion }

        private enum AscendantElement { Fire, Frost, Lightning, Earth, Blood, Pierce, Poison, Spirit, Bone, Wild, Nature, Holy }

        private sealed class AscendantPath
        {
            public string OmenName;
            public string OmenFlavor;
            public string OmenIcon;
            public AscendantMode OmenMode;
            public string MythicName;
            public string MythicFlavor;
            public string MythicIcon;
            public AscendantMode MythicMode;
            public AscendantElement Element;
        }

        private enum RangerTrapKind { Snare, Explosive, Venom }
    }
}
