/*
 * Data holders for talent trees. A TalentNode keeps its rank cap, grid row and column, an optional
 * prerequisite id, a color and an icon. TreeSetV2 groups a class tree with two spec trees and the
 * capstone id of each spec.
 */
using UnityEngine;

namespace ObleDor
{
    public class TalentNode
    {
        public string Id;
        public string RawName;
        public string RawDescription;
        public int MaxRanks;
        public int Row;
        public int Col;
        public string Requires;
        public string Color;
        public string Icon;
        /// <summary>
        /// Both keys are built from Id, so a node with Id "frost_nova" looks up
        /// "talent.frost_nova.name". The raw text is passed to Loc.T alongside the key.
        /// </summary>
        public string Name { get { return Loc.T("talent." + Id + ".name", RawName); } }
        public string Description { get { return Loc.T("talent." + Id + ".desc", RawDescription); } }
        
        public TalentNode(string id, string name, string description, int maxRanks, int row, int col, string requires=null, string color=null, string icon=null)
        {
            Id = id; RawName = name; RawDescription = description; MaxRanks = maxRanks; Row = row; Col = col; Requires = requires; Color = color; Icon = icon;
        }
    }

    public class TreeSetV2
    {
        public TalentNode[] ClassTree;
        
        public TalentNode[] ClassicSpecTree;
        public TalentNode[] AlternativeSpecTree;
        
        public string ClassicCapstoneId;
        public string AlternativeCapstoneId;
    }
}
