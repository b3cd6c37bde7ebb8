/*
 * Comparison engine activity definition, paired with the BibleReader tool. It extends the base
 * details XML with two text nodes: "cex" holds the engine XML and "bcx" holds the chapters. Both
 * are written and read after the base description and rewards.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

namespace EvleNex
{
    #region Activity Definition
    
    public class ComparisonEngineDefinition : ActivityDefinition
    {

        #region Constants
        private const string ComparisonEngineXmlNodeName = "cex";
        private const string BibleChaptersXmlNodeName = "bcx";
        #endregion

        #region Garbage
        public string ComparisonEngineXml { get; set; }
        public override ActivityType ActivityType 
        { 
            get { return ActivityType.ComparisonEngine; } 
        }

        public override ToolType ToolType
        {
            get { return ToolType.BibleReader; }
        }

        public string BibleChapters { get; set; }

        protected override void AddToDetailsNode(XMLNode node)
        {
            base.AddToDetailsNode(node);

            // The base method's null return does not end this override, so the node is checked
            // again before the text nodes are added.
            if (node == null)
            {
                return;
            }

            node.AddTextNode(ComparisonEngineXmlNodeName, ComparisonEngineXml);
            node.AddTextNode(BibleChaptersXmlNodeName, BibleChapters);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            base.FillWithDetailsNode(node);

            if (node == null)
            {
                return;
            }

            // Read after the base fields, in the same order in which they were written.
            ComparisonEngineXml = node.GetTextNode(ComparisonEngineXmlNodeName);
            BibleChapters = node.GetTextNode(BibleChaptersXmlNodeName);
        }

        #endregion Garbage
        #endregion Activity Definition
    }
}
