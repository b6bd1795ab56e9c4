/*
 * Holds one talent's identifier, name and description as public fields, set by the constructor.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;
using static Skills;
using ObleDor;

namespace ObleDor
{
    public class TalentDef
    {
        public string Id;
        public string Name;
        public string Description;
        /// <summary>
        /// Stores the arguments as given, with no null or empty checks.
        /// </summary>
        public TalentDef(string id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
        }
    }
}
