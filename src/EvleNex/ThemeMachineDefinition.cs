/*
 * Theme machine activity definition using the CallToAction tool. Its ThemeMachine data is written
 * into the details node ahead of the base fields and rebuilt from that same node on read.
 */
using Sfs2X.Entities.Data;
using UnityEngine;

namespace EvleNex{
	#region Activity

    public class ThemeMachineDefinition : ActivityDefinition {

		public override ActivityType ActivityType {
			get {
				return ActivityType.ThemeMachine;
			}
		}
		
		public override ToolType ToolType {
			get {
				return ToolType.CallToAction;
			}
		}

        public ThemeMachine themeData;

        protected override void AddToDetailsNode(XMLNode node)
        {
            // themeData must be set before ToSFSObject runs, because it is used here without a
            // null check.
            node.AddNode(themeData.ToXML());
            base.AddToDetailsNode(node);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            // Each fill replaces themeData with a new instance.
            themeData = new ThemeMachine();
            themeData.FromXML(node);

            base.FillWithDetailsNode(node);
        }
	}

    #endregion
}
