using System;

namespace Battle
{
    using System.Collections.Generic;
    using UnityEngine;



    /// <summary>
    /// 
    /// Description of a "spn"inner move.
    /// 
    /// </summary>
    public class SpinnerMoveDefn : BaseMoveDefn
    {
        public const string Type = "spn";
        /// <summary>
        /// These codes are the values of an action node's "typ" attribute.
        /// </summary>
        public const string NormalActionType = "N";
        public const string SpecialActionType = "S";
        public const string MissActionType = "M";

        /// <summary>
        /// 
        /// Description of a single potential "spn"inner move action.
        /// 
        ///</summary>
        public struct Action
        {
            public ActionInfo Info;
            /// <summary>
            /// Relative wedge size read from "rat", default 1. A WedgeRatio of 0 leaves the wedge
            /// out of the spinner.
            /// </summary>
            public int WedgeRatio;

            public Action(ActionInfo info, int wedgeRatio)
            {
                Info = info;
                WedgeRatio = wedgeRatio;
            }
        }

        // Implements BaseCombatMoveDefn.Type.
        public override string TypeAsString()
        {
            return Type;
        }

        /// <summary>
        /// Start spin speed
        /// </summary>
        public float BaseSpinnerSpeed { get; set; }

        /// <summary>
        /// Normal action description.
        /// </summary>
        public Action NormalAction { get; set; }

        /// <summary>
        /// Special action description.
        /// </summary>
        public Action SpecialAction { get; set; }

        /// <summary>
        /// Miss action description.
        /// </summary>
        public Action MissAction { get; set; }

        #region XML Parsing

        // Implements BaseMoveDefn.MoveToXml.
        protected override void MoveToXml(XMLNode moveNode)
        {
            base.MoveToXml(moveNode);

            if (moveNode == null)
            {
                return;
            }

            moveNode.SetAttribute("spd", BaseSpinnerSpeed.ToString());
        }

        // Implements BaseMoveDefn.MoveFromXml.
        protected override void MoveFromXml(XMLNode moveNode)
        {
            base.MoveFromXml(moveNode);

            if (moveNode == null)
            {
                return;
            }
            // Speed defaults to 1.0 when "spd" is absent.
            BaseSpinnerSpeed = (float)moveNode.GetDouble("spd", 1.0);
        }

        // Implements BaseMoveDefn.ActionsFromXml.
        protected override void ActionsFromXml(List<XMLNode> actionNodes)
        {
            base.ActionsFromXml(actionNodes);

            foreach (XMLNode actionNode in actionNodes)
            {
                string typ = actionNode.GetAttribute("typ");
                // Built before the type check, so a node with an unknown "typ" is parsed and then
                // dropped. A repeated type replaces the earlier one, and a type with no node keeps
                // the default struct, whose WedgeRatio is 0.
                var action = new Action(ActionInfo.FromXml(actionNode.GetFirstNodeOfType("info")), actionNode.GetInteger("rat", 1));
                switch (typ)
                {
                    case NormalActionType:
                        NormalAction = action;
                        break;

                    case SpecialActionType:
                        SpecialAction = action;
                        break;

                    case MissActionType:
                        MissAction = action;
                        break;
                }
            }
        }

        // Implements BaseMoveDefn.ActionsToXml.
        protected override List<XMLNode> ActionsToXml()
        {
            List<XMLNode> actionsNodes = base.ActionsToXml();
            if (actionsNodes == null)
            {
                return null;
            }

            // All three are written even when the XML lacked one; a missing action goes out with
            // "rat" 0.
            actionsNodes.Add(ActionToXml(NormalActionType, NormalAction));
            actionsNodes.Add(ActionToXml(SpecialActionType, SpecialAction));
            actionsNodes.Add(ActionToXml(MissActionType, MissAction));
            return actionsNodes;
        }

        /// <summary>
        /// Serializes an individual action.
        /// </summary>
        /// <param name="actionType">Type of action, eithe SpinnerMoveDefn.NormalActionType
        /// or SpinnerMoveDefn.SpecialActionType.</param>
        /// <param name="a">Move action object.</param>
        /// <returns>XML node of serialized action.</returns>
        private static XMLNode ActionToXml(string actionType, Action a)
        {
            XMLNode actionNode = CreateActionNode(a.Info);
            actionNode.SetAttribute("typ", actionType);
            actionNode.SetAttribute("rat", a.WedgeRatio.ToString());
            return actionNode;
        }

        /// <summary>
        /// Converts internal action type (as appears in the "typ" attribute of a "move.act" node) to its external
        /// string representation.
        /// </summary>
        /// <param name="actionType">Action type as found in the XML "typ" attribute of a "move.act" node.</param>
        /// <returns>String representation of action type.</returns>
        private static string ActionTypeToActionName(string actionType)
        {
            // Unknown codes give null.
            switch (actionType)
            {
                case NormalActionType:
                    return "Normal";

                case SpecialActionType:
                    return "Special";

                case MissActionType:
                    return "Miss";

                default:
                    return null;
            }
        }
        #endregion

        public SpinnerData ToSpinnerData()
        {
            // The argument order must match GetWedges (special, miss, normal), which also sets
            // their order around the circle.
            var rawWedges = GetWedges(SpecialAction.WedgeRatio, MissAction.WedgeRatio, NormalAction.WedgeRatio);

            var d = new SpinnerData(
                BaseSpinnerSpeed,
                rawWedges
                );

            return d;
        }

        /// <summary>
        /// If given "rat" (ratio) values convert them to wedge angles. Ratios gofrom special->miss->normal quudrants of
        /// a circle.
        /// </summary>
        public static List<SpinnerWedgeData> GetWedges(float ratioSpec, float ratioMiss, float ratioNorm)
        {
            // Each wedge starts where the previous one ended, in the order special, miss, normal,
            // covering 0 to 360 degrees. Example: ratios 1, 2 and 1 give a total of 4, so special
            // spans 0-90, miss 90-270 and normal 270-360.
            float angleStart, angleEnd;

            // compute total size of wedges
            float total = ratioSpec + ratioMiss + ratioNorm;

            var convertedWedges = new List<SpinnerWedgeData>();

            // convert special
            angleStart = 0.0f;
            angleEnd = angleStart + (ratioSpec/total) * 360.0f;
            // A zero ratio adds no wedge, but angleEnd still advances by zero, so the next wedge
            // starts at the same angle. With all three ratios at zero the angles are NaN from 0/0,
            // yet every check fails and the list comes back empty.
            if (ratioSpec > 0.0f)
            {
                convertedWedges.Add(new SpinnerWedgeData(
                    SpecialActionType,
                    ActionTypeToActionName(SpecialActionType),
                    angleStart,
                    angleEnd,
                    ratioSpec,
                    new Color32(255, 70, 9, 255)
                    ));
            }

            // convert miss
            angleStart = angleEnd;
            angleEnd = angleStart + (ratioMiss/total) * 360.0f;
            if (ratioMiss > 0.0f)
            {
                // The miss wedge takes its share of the circle but carries a fully transparent
                // colour.
                convertedWedges.Add(new SpinnerWedgeData(
                    MissActionType,
                    ActionTypeToActionName(MissActionType),
                    angleStart,
                    angleEnd,
                    ratioMiss,
                    Color.clear
                    ));
            }

            // convert normal
            angleStart = angleEnd;
            angleEnd = angleStart + (ratioNorm/total) * 360.0f;
            if (ratioNorm > 0.0f)
            {
                convertedWedges.Add(new SpinnerWedgeData(
                    NormalActionType,
                    ActionTypeToActionName(NormalActionType),
                    angleStart,
                    angleEnd,
                    ratioNorm,
                    new Color32(255, 122, 56, 255)
                    ));
            }

            return convertedWedges;
        }
    }
}
