/*
 * Base for one user's saved state on an activity: its key, a completion flag, and
 * subclass-specific details that travel as an XML string inside a server object. FromSFSObject
 * picks the subclass from the activity type the caller supplies, restores the common fields, and
 * then hands the parsed details element to that subclass. ToSFSObject goes the other way: the
 * subclass fills a details element, which is then stored as text.
 */
using System;

using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

using Xml;

namespace EvleNex
{
    /// <summary>
    /// User-specific metadata about a particular EvleNex activity.
    /// </summary>
    public abstract class UserActivityData
    {
        public const string KeyFieldName = "key";
        private const string IsCompleteFieldName = "isComplete";
        private const string DetailsFieldName = "details";
        private const string DetailsNodeName = "details";

        #region Properties

        /// <summary>
        /// Set only by FromSFSObject, so an instance created any other way has a null key.
        /// </summary>
        public string Key
        {
            get;
            private set;
        }

        public bool IsComplete
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Completion only moves forward here; only deserialisation can bring back a false value.
        /// </summary>
        public void MarkAsComplete()
        {
            this.IsComplete = true;
        }

        #region Entry & Exit

        protected UserActivityData()
            : base()
        {
        }

        public ISFSObject ToSFSObject()
        {
            ISFSObject obj = new SFSObject();

            // A null key is left out of the object rather than written.
            if (this.Key != null)
            {
                obj.PutUtfString(KeyFieldName, this.Key);
            }
            obj.PutBool(IsCompleteFieldName, this.IsComplete);

            XMLNode detailsNode = new XMLNode(DetailsNodeName);
            AddToDetailsNode(detailsNode);
            obj.PutUtfString(DetailsFieldName, detailsNode.ToString());

            return obj;
        }

        public static UserActivityData FromSFSObject(ISFSObject obj, ActivityType type)
        {
            if (obj == null)
            {
                return null;
            }

            UserActivityData inst;

            // Any type not listed throws NotSupportedException instead of returning null.
            switch (type)
            {
                case ActivityType.ComparisonEngine:
                    inst = new UserComparisonEngineData();
                    break;
                case ActivityType.Workbook:
                    inst = new UserWorkbookData();
                    break;
                case ActivityType.ActionLearning:
                    //We don't need a special user data class for AL
                    inst = new UserActionLearningData();
                    break;
                case ActivityType.FictionEngine:
                    // We don't need a special user data class for FEC.
                    inst = new UserActionLearningData();
                    break;
                case ActivityType.ThemeMachine:
                    inst = new UserThemeMachineData();
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (inst == null)
            {
                return null;
            }

            inst.Key = obj.GetUtfString(KeyFieldName);
            inst.IsComplete = obj.GetBool(IsCompleteFieldName);

            string detailsNodeStr = obj.GetUtfString(DetailsFieldName);
            // A missing or empty details string skips FillWithDetailsNode, so the subclass keeps
            // its constructor defaults.
            if (!string.IsNullOrEmpty(detailsNodeStr))
            {
                inst.FillWithDetailsNode(XMLNodeHandler.convert(detailsNodeStr));
            }

            return inst;
        }

        #endregion

        #region Polymorphics

        protected abstract void AddToDetailsNode(XMLNode node);

        protected abstract void FillWithDetailsNode(XMLNode node);

        #endregion
    }
}
