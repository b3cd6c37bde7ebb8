/*
 * Fact or fiction activity definition using the PostmansJournal tool. Its FictionEngineData goes
 * into the same details node as the base fields, ahead of the base description and rewards.
 */
using UnityEngine;

namespace EvleNex{
	#region Activity

    public class FictionEngineDefinition : ActivityDefinition {

		public override ActivityType ActivityType {
			get {
				return ActivityType.FictionEngine;
			}
		}
		
		public override ToolType ToolType {
			get {
				return ToolType.PostmansJournal;
			}
		}

        public FictionEngineData fictionData;

        protected override void AddToDetailsNode(XMLNode node)
        {
            // fictionData must be assigned before ToSFSObject runs, because it is used here
            // without a null check.
            node.AddNode(fictionData.ToXML());
            base.AddToDetailsNode(node);
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            // Each fill creates a new FictionEngineData, replacing any earlier one.
            fictionData = new FictionEngineData();
            fictionData.FromXML(node);

            base.FillWithDetailsNode(node);
        }
	}
	
	#endregion
}
