/*
 * Abstract base for activity definitions and their wire format. ToSFSObject writes the shared
 * fields plus a details XML string, which subclasses extend through AddToDetailsNode.
 * FromSFSObject reads the integer type, builds the matching subclass and passes the parsed details
 * XML to that subclass's FillWithDetailsNode, so each subclass's write and read hooks must use the
 * same node names. Static helpers map ActivityType to the short codes used as bundle key subtypes,
 * and to display names.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;

namespace EvleNex
{
    #region Base

    /// <summary>
    /// Activity Base which all activities will adhere
    /// </summary>
    public abstract class ActivityDefinition
    {
        #region Constants
        /// <summary>
        /// Field names in the SFS object. FromSFSObject reads back key, index, type and details.
        /// </summary>
        private const string KeyFieldName = "key";
        private const string IndexFieldName = "index";
        private const string ActivityTypeFieldName = "type";
        private const string IsMainFieldName = "isMain";
        private const string PreReqFieldName = "preReq";
        private const string DetailsFieldName = "details";

        private const string DescriptionAttributeName = "desc";
        private const string DetailsNodeName = "details";
        /// <summary>
        /// Short code for each activity type, used as a bundle key subtype. ActivityTypeToString
        /// and StringToActivityType convert between these codes and ActivityType, for example
        /// Workbook and "WB".
        /// </summary>
        private const string ActivityTypeName_ComparisonEngine = "CE";
        private const string ActivityTypeName_Workbook = "WB";
        private const string ActivityTypeName_ActionLearning = "AL";
        private const string ActivityTypeName_FactOrFiction = "FF";
        private const string ActivityTypeName_ThemeMachine = "TM";
        #endregion Constants
        #region Garbage

        static Dictionary<string, int> abk;
        
        public string Key { get; set; }

        public string Description { get; set; }

        public int IndexInChapter { get; set; }

        /// <summary>
        /// Each subclass returns a fixed value. It is written as an int under "type" and picks the
        /// subclass in FromSFSObject, so the enum values have to keep matching the stored data.
        /// </summary>
        public abstract ActivityType ActivityType { get; }

        public abstract ToolType ToolType { get; }

        public string PreReqKey { get; set; }

        /// <summary>
        /// Written as a child node of details only when it is non-null, and read back from the
        /// first "package" node.
        /// </summary>
        public Item.Package Rewards { get; set; }

        /// <summary>
        /// Generates a SFS message usable object, containing the relevant information for a client or for database storage.
        /// </summary>
        public ISFSObject ToSFSObject(bool isMain)
        {
            // isMain is not kept on the definition; the caller supplies it for each message.
            SFSObject obj = new SFSObject();
            obj.PutUtfString(KeyFieldName, Key);
            obj.PutInt(IndexFieldName, IndexInChapter);
            obj.PutUtfString(PreReqFieldName, PreReqKey);
            obj.PutInt(ActivityTypeFieldName, (int)ActivityType);
            obj.PutBool(IsMainFieldName, isMain);
            // The details node is built fresh on each call and sent as a string, so all subclass
            // data travels inside one UTF string field.
            XMLNode root = new XMLNode(DetailsNodeName);
            AddToDetailsNode(root); 
            obj.PutUtfString(DetailsFieldName, root.ToString());
            return obj;
        }

        /// <summary>
        /// Override this method to add to the details node, as the details node is converted into actual data you keep static.
        /// Add data into the details node that you want to keep static with the activity instance.
        /// </summary>
        protected virtual void AddToDetailsNode(XMLNode node)
        {
            // A null node is ignored here. Overrides that call base first must still check for
            // null themselves, because this return does not stop the override.
            if (node == null)
            {
                return;
            }

            // Rewards are serialised only when they are set.
            node.AddTextNode(DescriptionAttributeName, Description);
            //Serialising rewards
            if (Rewards != null)
            {
                node.AddNode(Rewards.ToXml());
            }
        }

        /// <summary>
        /// Parses the XML node detail, override this to fill specific activity details, if they are stored in this details node.
        /// </summary>
        protected virtual void FillWithDetailsNode(XMLNode node)
        {
            if (node == null)
            {
                return;
            }
            // Every subclass shown calls this from its own fill, so the description and rewards
            // are read from the same node as the subclass data.
            Description = node.GetTextNode(DescriptionAttributeName);

            //deserialising rewards
            XMLNode rewardNode = node.GetFirstNodeOfType("package");
            Rewards = Item.Package.FromXml(rewardNode);
        }

        /// <summary>
        /// Converts an Activity from a message payload, used during serialisation or deserialisation.
        /// </summary>
        public static ActivityDefinition FromSFSObject(ISFSObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            // The integer type decides which subclass is built. An unknown value throws
            // NotSupportedException, whereas a null obj returns null.
            ActivityType typ = (ActivityType)obj.GetInt(ActivityTypeFieldName);
            ActivityDefinition activity = null;
            switch (typ)
            {
                case ActivityType.ComparisonEngine:
                    activity = new ComparisonEngineDefinition();
                    break;
                case ActivityType.Workbook:
                    activity = new WorkbookDefinition();
                    break;
                case ActivityType.ActionLearning:
                    activity = new ActionLearningDefinition();
                    break;
                case ActivityType.FictionEngine:
                    activity = new FictionEngineDefinition();
                    break;
                case ActivityType.ThemeMachine:
                    activity = new ThemeMachineDefinition();
                    break;
                default:
                    throw new System.NotSupportedException();
            }
            if (activity != null)
            {
                // Only key and index are read from the top level. Everything else comes from the
                // details string, which is skipped when it is null or empty; the description,
                // rewards and subclass data are then left unset.
                activity.Key = obj.GetUtfString(KeyFieldName);
                activity.IndexInChapter = obj.GetInt(IndexFieldName);
                string detailsNodeStr = obj.GetUtfString(DetailsFieldName);
                if (!string.IsNullOrEmpty(detailsNodeStr))
                {
                    activity.FillWithDetailsNode(Xml.XMLNodeHandler.convert(detailsNodeStr));
                }
            }
            return activity;
        }
        /// <summary>
        /// Inverse of StringToActivityType. Both throw NotSupportedException for anything outside
        /// the five known types.
        /// </summary>
        private static string ActivityTypeToString(ActivityType activity)
        {
            switch (activity)
            {
                case ActivityType.ComparisonEngine:
                    return ActivityTypeName_ComparisonEngine;
                case ActivityType.Workbook:
                    return ActivityTypeName_Workbook;
                case ActivityType.ActionLearning:
                    return ActivityTypeName_ActionLearning;
                case ActivityType.FictionEngine:
                    return ActivityTypeName_FactOrFiction;
                case ActivityType.ThemeMachine:
                    return ActivityTypeName_ThemeMachine;
                default:
                    throw new System.NotSupportedException();
            }
        }

        private static ActivityType StringToActivityType(string activity)
        {
            switch (activity)
            {
                case ActivityTypeName_ComparisonEngine:
                    return ActivityType.ComparisonEngine;
                case ActivityTypeName_Workbook:
                    return ActivityType.Workbook;
                case ActivityTypeName_ActionLearning:
                    return ActivityType.ActionLearning;
                case ActivityTypeName_FactOrFiction:
                    return ActivityType.FictionEngine;
                case ActivityTypeName_ThemeMachine:
                    return ActivityType.ThemeMachine;
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Player-facing name for a type, separate from the short codes. For example, FictionEngine
        /// shows as "Fact or Fiction Engine".
        /// </summary>
        public static string ActivityTypeToDisplayableString(ActivityType type)
        {
            switch (type)
            {
                case ActivityType.ComparisonEngine:
                    return "Comparison Engine";
                case ActivityType.Workbook:
                    return "Academy Workbook";
                case ActivityType.ActionLearning:
                    return "Action Your Learnings";
                case ActivityType.FictionEngine:
                    return "Fact or Fiction Engine";
                case ActivityType.ThemeMachine:
                    return "Mean Machine";
                default:
                    throw new System.NotSupportedException();
            }
        }
        /// <summary>
        /// Returns true only when acRef is truthy, bundleKey is non-null, the keys match and the
        /// subtype parses to acRef's type. The subtype is parsed after the key check, so a matching
        /// key with an unknown subtype throws NotSupportedException instead of returning false.
        /// </summary>
        public static bool IsReferencingBundleKey(ActivityReference acRef, Bundles.BundleKey bundleKey)
        {
            if (!acRef || (bundleKey==null))
            {
                return false;
            }
            if (acRef.Key != bundleKey.InnerKey)
            {
                return false;
            }
            ActivityType typ = StringToActivityType(bundleKey.Subtype);
            if (acRef.Type != typ)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds an EvleNex bundle key from the activity key and the type's short code. For
        /// example, ("k", ThemeMachine) passes "TM". An unknown type throws.
        /// </summary>
        public static Bundles.BundleKey CreateBundleKey(string activityKey, ActivityType type)
        {
            return new Bundles.BundleKey(Bundles.BundleType.EvleNex, activityKey, ActivityTypeToString(type));
        }

        #endregion Garbage
    }

    #endregion
}
