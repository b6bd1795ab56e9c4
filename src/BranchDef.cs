/*
 * Defines branch and sub-spec records whose display text is looked up through Loc.T with a key
 * built from LocKey, passing the raw text as the fallback. The property setters write only the raw
 * fields.
 */
namespace ObleDor
{
    public class SubSpecDef
    {
        public string RawName, RawRole, RawDescription;
        public string CapstoneId;
        public TalentNode[] Tree;
        internal string LocKey;
        public string Name { get => Loc.T(LocKey + ".name", RawName); set => RawName = value; }
        public string Role { get => Loc.T(LocKey + ".role", RawRole); set => RawRole = value; }
        public string Description { get => Loc.T(LocKey + ".desc", RawDescription); set => RawDescription = value; }
    }
    public class BranchDef
    {
        public string RawName, RawDescription, RawBaseSpellHint;
        internal string LocKey;
        public string Color;
        public TalentNode[] Tree;
        public SubSpecDef[] Subs;
        public bool ComingSoon;
        public string[] PlannedSubNames;
        public string Name { get => Loc.T(LocKey + ".name", RawName); set => RawName = value; }
        public string Description { get => Loc.T(LocKey + ".desc", RawDescription); set => RawDescription = value; }
        public string BaseSpellHint
        {
            // Unlike the other texts, this key is built from Loc.Slug of the raw hint rather than
            // from LocKey, in the form spell.<slug>.name.
            get => Loc.T("spell." + Loc.Slug(RawBaseSpellHint) + ".name", RawBaseSpellHint);
            set => RawBaseSpellHint = value;
        }
    }
}
