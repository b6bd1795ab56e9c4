/*
 * Declares the enumerations shared across the mod: player class, difficulty, language, capstone
 * aura visibility, level gate mode, equipment restriction mode, wild form and ability resource. It
 * also declares an assembly-level attribute type in the compiler-services namespace.
 */
namespace ObleDor
{
    public enum PlayerClass
    {
        /// <summary>
        /// None is value zero, the default for an unset class field.
        /// </summary>
        None,
        Mage,
        Berserker,
        Necromancer,
        Einherjar,
        Guardian,
        Druid,
        Ranger
    }

    public enum ModDifficulty
    {
        Saga, Midgard, Jotunheim, Ragnarok
    }

    public enum ModLanguage
    {
        Auto, English, French, Spanish, German, Russian, Italian, Chinese, Korean, Japanese
    }

    public enum CapstoneAuraVisibility
    {
        All, OthersOnly, Off
    }

    public enum LevelGateMode
    {
        Off,
        Bosses,
        WorldAge
    }

    public enum EquipmentRestrictionMode
    {
        Off,
        Class,
        Branch
    }

    public enum WildForm
    {
        None,
        Wolf,
        Bear,
        Raven
    }

    public enum AbilityResource
    {
        Stamina,
        Eitr
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The constructor keeps no field, so the assembly name exists only as the recorded attribute
    /// argument. AllowMultiple lets one assembly apply it once per target assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        internal IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
