/*
 * Activity definition for the ActionLearning type, with no tool; it adds nothing to the base
 * details XML, so it carries only the shared fields.
 */
using UnityEngine;

namespace EvleNex
{
    #region Activity
    
    public class ActionLearningDefinition : ActivityDefinition
    {
        
        public override ActivityType ActivityType
        {
            get { return ActivityType.ActionLearning; }
        }

        public override ToolType ToolType
        {
            get { return ToolType.None; }
        }

    }

    #endregion
}
