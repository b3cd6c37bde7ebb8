using System.Collections.Generic;

namespace Battle
{


    /// <summary>
    /// 
    /// Description of a "ran"dom move.
    /// 
    /// </summary>
    public class RandomMoveDefn : BaseMoveDefn
    {
        public const string Type = "ran";

        /// <summary>
        /// 
        /// Description of a single potential "ran"dom move action.
        /// 
        /// </summary> 
        public struct Action
        {
            public readonly ActionInfo Info;
            /// <summary>
            /// Weight read from "rat", which defaults to 1 when the attribute is absent.
            /// </summary>
            public readonly int OddsRatio;

            public Action(ActionInfo info, int oddsRatio)
            {
                Info = info;
                OddsRatio = oddsRatio;
            }
        }

        /// <summary>
        /// Key is the currency type (i.e. Currency.Type) and value is action data.
        /// </summary>
        public readonly Dictionary<int, Action> Actions = new Dictionary<int, Action>();

        /// <summary>
        /// Construct.
        /// </summary>
        public RandomMoveDefn()
        {
        }

        // Implements BasCombatMoveDefn.TypeAsString.
        public override string TypeAsString()
        {
            return Type;
        }

        #region XML parsing

        /// <summary>
        /// Charge required to perform this move.
        /// </summary>
        public int Charge { get; set; }

        // Implements BaseMoveDefn.MoveFromXml.
        protected override void MoveFromXml(XMLNode moveNode)
        {
            base.MoveFromXml(moveNode);
            // A missing "cha" means the move needs no charge.
            Charge = moveNode.GetInteger("cha", 0);
        }

        // Implements BaseMoveDefn.MoveToXml.
        protected override void MoveToXml(XMLNode moveNode)
        {
            base.MoveToXml(moveNode);

            if(moveNode == null)
            {
                return;
            }

            moveNode.SetAttribute("cha", Charge.ToString());
        }

        // Implements BaseMoveDefn.ActionFromXml.
        protected override void ActionsFromXml(List<XMLNode> actionNodes)
        {
            base.ActionsFromXml(actionNodes);

            foreach (XMLNode actionNode in actionNodes)
            {
                // -1 is both the default for a missing "typ" and the skip marker, so such nodes
                // never enter Actions.
                int currencyType = actionNode.GetInteger("typ", -1);
                if (currencyType == -1)
                {
                    // skip actions with invalid currency type attributes
                    continue;
                }

                ActionInfo actionInfo = ActionInfo.FromXml(actionNode.GetFirstNodeOfType("info"));
                int oddsRatio = actionNode.GetInteger("rat", 1);
                // One action per currency type: a later node with the same "typ" replaces the
                // earlier one.
                Actions[currencyType] = new Action(actionInfo, oddsRatio);
            }
        }

        // Implements BaseMoveDefn.ActionsToXml.
        protected override List<XMLNode> ActionsToXml()
        {
            List<XMLNode> actionsNodes = base.ActionsToXml();
            // A null list from the base stops the actions from being written at all.
            if(actionsNodes == null)
            {
                return null;
            }

            // Each entry writes its key as "typ" and its weight as "rat", the attributes
            // ActionsFromXml reads.
            foreach(KeyValuePair<int, Action> kvp in Actions)
            {
                actionsNodes.Add(ActionToXml(kvp.Key, kvp.Value));
            }

            return actionsNodes;
        }

        /// <summary>
        /// Serializes an individual action to xml.
        /// </summary>
        private static XMLNode ActionToXml(int currencyType, Action a)
        {
            XMLNode actionNode = CreateActionNode(a.Info);
            actionNode.SetAttribute("typ", currencyType.ToString());
            actionNode.SetAttribute("rat", a.OddsRatio.ToString());
            return actionNode;
        }

        #endregion
    }
}
