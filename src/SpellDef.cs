using System;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ObleDor
{
    public class SpellDef
    {
        // RawName is the internal key.
        // Name is the localized display name, resolved through Loc using a
        // slug of RawName as the lookup key, with RawName as the fallback.
        public string RawName;
        public string Name
        {
            get => Loc.T("spell." + Loc.Slug(RawName) + ".name", RawName);
            // The setter writes RawName, so assigning a display name replaces the lookup key
            // rather than a translation.
            set => RawName = value;
        }

        public int UnlockLevel;
        public float Cooldown;
        public float StaminaCost;
        public string IconItem;
        /// <summary>
        /// Receives the caster and the spell level.
        /// </summary>
        public Action<Player, int> CastAction;
        /// <summary>
        /// Maps a level to its description text.
        /// </summary>
        public Func<int, string> Describe;
        public float CastTime;
    }

}
