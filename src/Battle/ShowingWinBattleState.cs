/*
 * Handles a won battle: tracks the win, disables the run UI and starts a staggered victory
 * animation for each combatant, then after one second runs the win screen. Inside a "BattleWin"
 * user transaction, the win screen fires quest events, updates the mob with UpdateProp(true),
 * shows the win panel, computes the star rating and grants rewards. It then waits until the panel
 * stack is empty before moving to LeavingBattleState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Item;
using UnityEngine;
using QuestSystem;
using Random = UnityEngine.Random;

namespace Battle
{
    public class ShowingWinBattleState : BaseBattleLogicState
    {
        private bool isShowingUi;

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            string playerCount = (context.CombatantManager.NumPlayers + "Player");
            Log.TrackGA("Battle:Win:" + context.MobData.TypeKey + ":" + playerCount);

            context.UiPanel.EnableRunUi(false);

            CelebrateWin(context);

            yield return new WaitForSeconds(1f);

            yield return context.MonoBehaviour.StartCoroutine(ShowWinUiCoroutine(context));
        }
        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            return new LeavingBattleState();
        }

        /// <summary>
        /// Raises one "BattleWon" quest event and one "AutoDefeated" event per NPC key with its
        /// count, adding the room key when return data exists.
        /// </summary>
        private void FireBattleWinQuestEvents(BattleLogicContext context)
        {
            //Fire quest behind the scenes When we complete the battle sequence
            string room = string.Empty;
            if (Transition.TransitionManager.ExplorableReturnData != null)
                room = Transition.TransitionManager.ExplorableReturnData.RoomKey;

            Debug.Log("Battle win quest event room " + room);

            //Global battle win event
            QuestEvent questEvent = new QuestEvent("BattleWon");
            // Room stays empty, and is left out of the parameters, when there is no explorable
            // return data.
            if (room != string.Empty)
                questEvent.parameters["room"] = room;
            QuestManager.Instance.ProcessEvent(questEvent);

            //Fire enemy defeated for each npc type
            Dictionary<string, int> defeatedEnemies = new Dictionary<string, int>();
            context.CombatantManager.ForEachController(c =>
            {
                string npcKey = string.Empty;
                // Controllers whose id maps to no NPC key are not counted; three controllers
                // sharing one key yield a single event with amount 3.
                if (context.CombatantManager.TryFindNpcKey(c.Id, out npcKey))
                {
                    if (defeatedEnemies.ContainsKey(npcKey))
                        defeatedEnemies[npcKey] += 1;
                    else
                        defeatedEnemies[npcKey] = 1;
                }
            }
            , false, false);


            foreach (var item in defeatedEnemies)
            {
                questEvent = new QuestEvent("AutoDefeated", item.Key);
                questEvent.parameters["amount"] = item.Value;
                if (room != string.Empty)
                    questEvent.parameters["room"] = room;
                QuestManager.Instance.ProcessEvent(questEvent);
            }
        }

        private void CelebrateWin(BattleLogicContext context)
        {
            context.CombatantManager.ForEachController(c =>
            {
                // Each controller gets its own coroutine, so the animations run in parallel.
                context.MonoBehaviour.StartCoroutine(PlayWinAnimationCoroutine(c));
            }, true, true);
        }

        private IEnumerator PlayWinAnimationCoroutine(CombatantViewController c)
        {
            if (c == null)
            {
                yield break;
            }

            // A random delay of 0 to 0.3 seconds staggers the victory animations.
            yield return new WaitForSeconds(Random.Range(0f, 0.3f));
            c.UpdateForVictory();
        }

        private IEnumerator ShowWinUiCoroutine(BattleLogicContext context)
        {
            isShowingUi = true;
            UIGamePanelManager.Instance.HideHUD();

            // The transaction brackets the quest events, the mob update and the reward grant.
            Singleton<Requests.RequestManager>.Instance.UserTransactionStack.Start(context.SmartFox, "BattleWin");

            //Do our quest events before we update our mob as successful
            FireBattleWinQuestEvents(context);

            context.MobData.UpdateProp(true);

            var panel = UIGamePanelManager.Instance.Show<UIBattleWinPanel>(true);

            PopulatePanelWithRewards(context, panel);

            Singleton<Requests.RequestManager>.Instance.UserTransactionStack.End("BattleWin");

            // Cleared by the panel manager once the panel stack is empty; polled each frame below.
            UIGamePanelManager.Instance.ExecuteWhenStackIsEmpty(() => isShowingUi = false);

            while (isShowingUi)
            {
                yield return null;
            }
        }

        private static void PopulatePanelWithRewards(BattleLogicContext context, UIBattleWinPanel panel)
        {
            // Without a panel, no rating is calculated, no rewards are granted and no win event is
            // tracked.
            if (panel == null)
            {
                return;
            }

            float ratingRatio;
            int starsWon = CalculateStarRating(context, context.CombatantManager.Me, out ratingRatio);

            Package rewards = ParseThenSendRewards(context, ratingRatio, starsWon, panel);

            string eventName = "BattleWin";
            Plist param = new Plist();
            param.Add("key", context.MobData.TypeKey);
            param.Add("players", context.CombatantManager.NumPlayers);
            param.Add("stars", starsWon);
            Log.TrackEvent(eventName, param);
        }

        private static float GetBattleRating(BattleLogicContext context, CombatantViewController c)
        {
            return context.BattleStarsRating[c.Id];
        }

		/// <summary>
		/// Syncs ratings and difficulty, then scales the thresholds to 160 minus the difficulty.
		/// For example, difficulty 10 gives a range of 150, so more than 90 earns 2 stars and more
		/// than 135 earns 3. A rating of 100 then gives 2 stars and a ratio of about 0.67. The
		/// comparisons are strict, so exactly 135 gives 2 stars.
		/// </summary>
		private static int CalculateStarRating(BattleLogicContext context, CombatantViewController c, out float ratingRatio)
		{

            context.SyncBattleStarsRating();
            context.SyncDifficulty();
            var rating = context.BattleStarsRating[c.Id];
			var maxStarScore = 160f;
			var star2Multiplier = 0.6f;
			var star3Multiplier = 0.9f;
			var star2Threshold = star2Multiplier * (maxStarScore - context.BattleDifficulty);
			var star3Threshold = star3Multiplier * (maxStarScore - context.BattleDifficulty);

			// The ratio is clamped to 0..1 and passed on for display with the rewards.
			ratingRatio = Mathf.Clamp01(rating / (maxStarScore-context.BattleDifficulty));
			Log.TrackInfo("Battle", "Rating=" + rating + "  RatingRatio=" + ratingRatio);

			if (rating > star3Threshold)
			{
				return 3;
			}

			if (rating > star2Threshold)
			{
				return 2;
			}

			return 1;
			
		}

        /// <summary>
        /// Syncs the rewards node and loot table key. With a loot table key, the aether and RP from
        /// the rewards are added to the inventory at once. The remaining items are requested from
        /// the server for the star count and fill the panel when the reply arrives; this path
        /// returns null. Otherwise the reward items are filtered by stars, granted and returned.
        /// </summary>
        private static Package ParseThenSendRewards(BattleLogicContext context, float rating, int stars, UIBattleWinPanel panel)
        {
            context.SyncRewardsNode();
            context.SyncLootTable();
            XMLNode rewardsNode = context.RewardsNode;
            Package rewards = Package.FromXml(rewardsNode);
            var numPlayers = context.CombatantManager.NumPlayers;

            if (rewardsNode == null)
            {
                // Should never happen
                Debug.LogError("[BATTLE] No rewards received from the server");
                return null;
            }
            else
            {
                string numPlayersParam = (numPlayers + "Player");
                Log.TrackGA("Battle:WinStars:" + stars + ":" + context.MobData.TypeKey + ":" + numPlayersParam);

                if (!string.IsNullOrEmpty(context.LootTableKey))
                {
                    Log.TrackInfo("Battle", "Getting loot from  table " + context.LootTableKey);

                    var packageItems = new List<PackageItem>();
                    packageItems.Add(new PackageItem("CUR_Aether", rewards.Aether));
                    packageItems.Add(new PackageItem("CUR_RP", rewards.RP));
                    //Transition the sack of aether into the inventory
                    var localPackage = new Package(packageItems);
                    ItemManager.Instance.AddPackage(localPackage);
                    // The panel is populated only when the server returns a result.
                    TAExtensionRequestUtility.GetLootTableRewards(Singleton<GameCore>.Instance.SmartFox, result =>
                    {
                        if (result != null)
                        {
                            panel.Populate(rating, stars, result.rewardItemKeys, result.rewardQuantities, result.otherItemKeys, result.otherItemQuantities);
						}
                    }
                    , context.LootTableKey, stars);
                }
                else
                {
                    var aggregatedResults = new List<PackageItem>();
                    var numItemsLogged = 0;
                    // Keeps only the first stars entries, and a null entry still counts towards
                    // the limit. With 2 stars and items A, null, C, only A is kept.
                    foreach (var result in rewards.Items)
                    {
                        ++numItemsLogged;
                        if (numItemsLogged > stars || result == null)
                        {
                            //Catch if we have more reward items than star rating, or result row is null, we need to ignore this and move on.
                            continue;
                        }
                        aggregatedResults.Add(result);
                    }
                    // Aether and RP are added after the filter, so they are granted regardless of
                    // stars.
                    aggregatedResults.Add(new PackageItem("CUR_Aether", rewards.Aether));
                    aggregatedResults.Add(new PackageItem("CUR_RP", rewards.RP));
                    rewards = new Package(aggregatedResults);
                    ItemManager.Instance.AddPackage(rewards);
                    return rewards;
                }
            }
            return null;
        }
    }
}
