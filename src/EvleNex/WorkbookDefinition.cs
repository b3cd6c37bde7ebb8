/*
 * Workbook activity definition with no tool. Besides the base description and rewards, it stores
 * one Url in a "url" text node of the details XML.
 */
using UnityEngine;
using Sfs2X.Entities.Data;

namespace EvleNex
{
    public class WorkbookDefinition : ActivityDefinition
    {
        #region Constants
        private const string UrlXmlNodeName = "url";
        #endregion

        #region Garbage
        public string Url { get; set; }
        public override ActivityType ActivityType
        {
            get { return ActivityType.Workbook; }
        }

        public override ToolType ToolType
        {
            get { return ToolType.None; }
        }

        protected override void AddToDetailsNode(XMLNode node)
        {
            base.AddToDetailsNode(node);
            // Checked again here, because the base method returning on null does not stop this
            // override.
            if (node == null)
            {
                return;
            }
            node.AddTextNode(UrlXmlNodeName, Url);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            base.FillWithDetailsNode(node);
            if (node == null)
            {
                return;
            }

            // Read after the base fields, mirroring the write order.
            Url = node.GetTextNode(UrlXmlNodeName);
        }

        #endregion Garbage
    }
}
