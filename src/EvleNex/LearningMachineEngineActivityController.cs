/*
 * Drives one activity tile on the learning machine. Populate stores the activity and its completed
 * flag, fills the title, description and icon from the activity definition, then SetState either
 * shows the completed look or lays out the rewards. Rewards are item icons loaded from bundles
 * plus RP and Aether counts. When any active child TweenAlpha exists, a coroutine fades the
 * rewards in one at a time until the tile is marked complete. TweenIn slides the tile up from
 * below, plays a sound after the same delay and shows the given pipes when the slide ends.
 */
using UnityEngine;
using System.Collections;

namespace EvleNex
{
	public class LearningMachineEngineActivityController : MonoBehaviour
	{
		public ActivityData Activity { get; private set; }
		
		public UILabel titleLabel;
		public UILabel descriptionLabel;
		
		public UISprite activityIcon;

		public GameObject rewards;

		public GameObject completedIcon;

		public GameObject rpReward;

		public GameObject aetherReward;

		public UITexture[] itemRewardIcons;

		public GameObject leftPipes;
		public GameObject rightPipes;
		private GameObject pipesToShow;
		/// <summary>
		/// Filled in SetRewards with the TweenAlpha components found on active children, then read
		/// in turn by CycleThroughRewards.
		/// </summary>
		private TweenAlpha[] rewardsTweeners;
		private bool isCompleted = false;

		/// <summary>
		/// Index of the reward being faded; it is never reset, so a restarted cycle carries on from
		/// where the last one stopped.
		/// </summary>
		private int currentTween = 0;

		/// <summary>
		/// Before Populate, Activity is null and isCompleted is false, so this does nothing; after
		/// it, re-enabling the tile applies its current state again.
		/// </summary>
		void OnEnable() 
		{
			SetState();
		}
	
		public void Populate(ActivityData activity, bool isComplete)
		{
			Activity = activity;
			isCompleted = isComplete;

			ActivityDefinition def = activity.ActivityDefinition;

			SetActivityTitle(def.ActivityType);

			SetActivityDescription(def);
			
			SetActivitySprite(def.ActivityType);

			SetState();
		}
		
		/// <summary>
		/// Without a TweenPosition the tile just snaps to targetPos and the pipes are left as they
		/// are.
		/// </summary>
		public void TweenIn(Vector3 targetPos, GameObject pipes, float delay)
		{
			TweenPosition tween = GetComponent<TweenPosition>();
			if(tween != null)
			{
				// The tile starts 800 units below the target and tweens back up; for a target y of
				// 100 it begins at y -700.
				transform.localPosition = new Vector3(targetPos.x, targetPos.y - 800.0f,targetPos.z);
				tween.to = targetPos;
				tween.from = transform.localPosition;
				tween.delay = delay;
				pipesToShow = pipes;
				// ActivatePipes runs when the slide finishes, so the pipes appear only after the
				// tile has arrived.
				EventDelegate.Add(tween.onFinished, 
				                  new EventDelegate.Callback(ActivatePipes));				
				tween.PlayForward();
				
				// The sound waits the same delay as the tween so it starts with the movement.
				StartCoroutine(PlayTweenInSound(delay));
			}
			else
			{
				transform.localPosition = targetPos;
			}
		}
		
		public void ActivatePipes()
		{
			if(pipesToShow != null)
			{
				pipesToShow.SetActive(true);
			}
		}
		
		private void SetState()
		{
			// A completed tile shows no rewards; an incomplete one lays them out only once an
			// activity has been given.
			if(isCompleted)
			{
				SetComplete();
			}
			else
			{
				if(Activity != null)
				{
					SetRewards(Activity.ActivityDefinition);
				}
			}
		}
		
		private void SetRewards(ActivityDefinition definition)
		{
			int itemIndex = 0;
			// Items fill icon slots in order, and items beyond the number of slots are skipped.
			// With 2 items and 4 slots, slots 0 and 1 load textures and slots 2 and 3 are hidden
			// below.
			foreach(Item.PackageItem item in definition.Rewards.Items)
			{
				if(itemIndex >= itemRewardIcons.Length)
					break;
				
				// The icon key depends on whether the item is gendered and on the gender of the
				// player's avatar.
				Bundles.BundleKey key = Item.ItemDefn.CreateIconBundleKey(item.ItemKey, 
				                                                          item.ToUserItem().defn.IsGendered,
				                                                          Singleton<GameCore>.Instance.PlayerAvatarConfig.gender);
				
				StartCoroutine(Bundles.BundleManager.Instance.DownloadAndSetUITexture(itemRewardIcons[itemIndex],
				                                                                                  key));
				
				itemIndex++;
			}
			
			for(int i = itemIndex; i < itemRewardIcons.Length; i++)
			{
				// Hides the slot's parent object, so the whole slot goes, not only its texture.
				itemRewardIcons[i].transform.parent.gameObject.SetActive(false);
			}


			// The RP and Aether rows appear only for positive amounts, and their text is set only
			// when the row has a UILabel child.
			if(definition.Rewards.RP > 0)
			{
				rpReward.SetActive(true);

				UILabel rpLabel = rpReward.GetComponentInChildren<UILabel>();
				if(rpLabel != null)
				{
					rpLabel.text = definition.Rewards.RP.ToString();
				}
			}
			else
			{
				rpReward.SetActive(false);
			}
			
			if(definition.Rewards.Aether > 0)
			{
				aetherReward.SetActive(true);

				UILabel aetherLabel =  aetherReward.GetComponentInChildren<UILabel>();
				if(aetherLabel != null)
				{
					aetherLabel.text = definition.Rewards.Aether.ToString();
				}
			}
			else
			{
				aetherReward.SetActive(false);
			}


			// GetComponentsInChildren skips inactive objects by default, so tweeners on reward
			// rows switched off above are left out of the cycle.
			rewardsTweeners = GetComponentsInChildren<TweenAlpha>();
			if(rewardsTweeners.Length > 0)
			{
				StartCoroutine(CycleThroughRewards());
			}
		}

		private IEnumerator CycleThroughRewards()
		{
			// The flag is checked only between rounds, so a round already running when SetComplete
			// is called plays to its end.
			while(!isCompleted)
			{
				TweenAlpha tween = rewardsTweeners[currentTween];
				tween.PlayForward();
				yield return new WaitForSeconds(2.5f);
				tween.PlayReverse();
				yield return new WaitForSeconds(.45f);

				// Mathf.Repeat wraps the index; with 3 tweeners, index 2 plus 1 becomes 0.
				currentTween = (int)Mathf.Repeat(currentTween + 1, rewardsTweeners.Length);
			}
		}

		public void SetComplete()
		{
			// Setting the flag also ends the reward cycle loop.
			isCompleted = true;

			if(completedIcon != null)
			{
				completedIcon.SetActive(true);
			}

			if(rewards != null)
			{
				rewards.SetActive(false);
			}


			UIButton button = GetComponentInChildren<UIButton>();
			if(button != null)
			{
				button.defaultColor = Color.white;
			}
		}

		public void OpenActivity()
		{
			// Hands the stored activity to the machine controller; Activity is still null if
			// Populate was never called.
			LearningMachineController.Instance.OpenActivity(Activity);
			AR_AudioManager.Instance.PlayUIAudio("MenuPanelOpen");
		}
		
		private IEnumerator PlayTweenInSound(float delay = 0.0f)
		{
			yield return new WaitForSeconds(delay);
			AR_AudioManager.Instance.PlayUIAudio("EngineTweenIn");
		}
		
		private void SetActivityTitle(ActivityType activityType)
		{
			// Activity types without a case leave the label text unchanged.
			if(titleLabel != null)
			{
				switch(activityType)
				{
				case ActivityType.ComparisonEngine:
					titleLabel.text = "Comparison Engine";
					break;
				case ActivityType.Workbook:
					titleLabel.text = "Workbook";
					break;
				case ActivityType.ActionLearning:
					titleLabel.text = "Action Learning Center";
					break;
				case ActivityType.FictionEngine:
					titleLabel.text = "Fact or Fiction Engine";
					break;
				case ActivityType.ThemeMachine:
					titleLabel.text = "Mean Machine";
					break;
				}
			}
		}
		
		private void SetActivityDescription(ActivityDefinition def)
		{
			if(descriptionLabel != null)
			{
				// Text from the definition wins; the fixed texts below are used only when it is
				// null or empty.
				if(!string.IsNullOrEmpty(def.Description))
				{
					descriptionLabel.text = def.Description;
				}
				else
				{
					switch(def.ActivityType)
					{
					case ActivityType.ComparisonEngine:
						descriptionLabel.text = "Compare the story of Aethasia to the story of the Bible.";
						break;
					case ActivityType.Workbook:
						descriptionLabel.text = "Do a worksheet.";
						break;
					case ActivityType.ActionLearning:
						descriptionLabel.text = "Action Learnings";
						break;
					case ActivityType.FictionEngine:
						descriptionLabel.text = "Time to play fact or fiction!";
						break;
					case ActivityType.ThemeMachine:
						descriptionLabel.text = "Discover the different themes in the story of the Bible.";
						break;
					}
				}
			}
		}
		
		private void SetActivitySprite(ActivityType activityType)
		{
			// Types without a case keep whatever sprite is already set.
			if(activityIcon != null)
			{
				switch(activityType)
				{
				case ActivityType.ComparisonEngine:
					activityIcon.spriteName = "UI_LM_IconComparison";
					break;
				case ActivityType.Workbook:
					activityIcon.spriteName = "UI_LM_IconFact";
					break;
				case ActivityType.ActionLearning:
					activityIcon.spriteName = "UI_LM_IconMission";
					break;
				case ActivityType.ThemeMachine:
					activityIcon.spriteName = "UI_LM_IconMean";
					break;
				case ActivityType.FictionEngine:
					activityIcon.spriteName = "UI_LM_IconFactFiction";
					break;
				}
			}
		}
		
	}
}
