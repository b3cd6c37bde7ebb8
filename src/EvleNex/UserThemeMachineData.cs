/*
 * Per-user theme machine progress. It holds the question ids whose rewards were claimed, plus two
 * one-way flags: all rewards claimed and next activity unlocked. The flags are stored as
 * attributes on the details node, and each id as a RewardClaimed child with an Id attribute.
 * FillWithDetailsNode reads the same names back.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace EvleNex {
    public class UserThemeMachineData : UserActivityData
    {
        private const string RewardClaimedNodeName = "RewardClaimed";
        private const string RewardIdAttributeName = "Id";
        private const string ClaimedAllAttributeName = "ClaimedAll";
        private const string UnlockedNextAttributeName = "UnlockedNext";

        /// <summary>
        /// The setters below change these only to true; loading from stored data is the only way
        /// they return to false.
        /// </summary>
        public bool ClaimedAllRewards { get; private set; }
        public bool UnlockedNextActivity { get; private set; }
        private List<int> rewardQuestionIds = new List<int>();
        /// <summary>
        /// Returns the live list. FillWithDetailsNode swaps in a new list, so a reference taken
        /// earlier no longer reflects the loaded ids.
        /// </summary>
        public List<int> RewardQuestionIds { get { return rewardQuestionIds; } }

        public void AddRewardClaimed(int id)
        {
            // Duplicate ids are ignored, so each id is saved once.
            if (!rewardQuestionIds.Contains(id))
            {
                rewardQuestionIds.Add(id);
            }
        }

        public void SetAllRewardsClaimed()
        {
            ClaimedAllRewards = true;
        }

        public void SetUnlockedNextActivity()
        {
            UnlockedNextActivity = true;
        }

        protected override void AddToDetailsNode(XMLNode node)
        {
            if (node == null)
            {
                return;
            }
            // bool.ToString writes "True" or "False".
            node.SetAttribute(ClaimedAllAttributeName, ClaimedAllRewards.ToString());
            node.SetAttribute(UnlockedNextAttributeName, UnlockedNextActivity.ToString());
            for (int i = 0; i < rewardQuestionIds.Count; i++)
            {
                XMLNode childNode = new XMLNode(RewardClaimedNodeName);
                childNode.SetAttribute(RewardIdAttributeName, rewardQuestionIds[i].ToString());
                node.AddNode(childNode);
            }
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            if (node == null)
            {
                return;
            }

            // false is passed as the default for each flag.
            ClaimedAllRewards = node.GetBoolean(ClaimedAllAttributeName, false);
            UnlockedNextActivity = node.GetBoolean(UnlockedNextAttributeName, false);

            rewardQuestionIds = new List<int>();
            List<XMLNode> rewardsClaimedNodes = node.GetNodesOfType(RewardClaimedNodeName);
            for (int i = 0; i < rewardsClaimedNodes.Count; i++)
            {
                XMLNode childNode = rewardsClaimedNodes[i];
                // -1 is passed as the fallback, and any id below 0 is dropped, so the fallback
                // never enters the list.
                int rewardId = childNode.GetInteger(RewardIdAttributeName, -1);
                if (rewardId > -1)
                {
                    rewardQuestionIds.Add(rewardId);
                }
            }
        }
    }
}
