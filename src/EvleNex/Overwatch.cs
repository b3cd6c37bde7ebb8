/*
 * Coordinates the learning machine scene through a static instance. It keeps one of two panels
 * open, the bridge panel or the comparison engine panel, loads a chapter's data from the server
 * over SmartFox and lists its activities on the bridge, and opens the panel or page for a chosen
 * activity. On completion it grants rewards, marks the user activity done and reports it to the
 * server. The current chapter key is kept in PlayerPrefs so it survives restarts.
 */
using Sfs2X;

using System;
using System.Collections;
using System.Collections.Generic;

using EvleNex;

using UnityEngine;

namespace EvleNex
{
	public class Overwatch : MonoBehaviour
	{
        /// <summary>
        /// Set in Awake; if more than one exists, the last to wake is kept.
        /// </summary>
        public static Overwatch instance { get; private set; }

        [SerializeField]
        private Camera foregroundCamera;

        [SerializeField]
        private GameObject laurentUIParent;

		private const string CurrentChapterPrefKey = "EvleNex.CurrentChapter";

		private ChapterDefinition currentChapter;
		private bool isLoadingChapter;

		private BridgePanelController bridgePanel;
		private ComparisonEnginePanelController comparisonEnginePanel;

		private SmartFox SmartFox { get { return Singleton<GameCore>.Instance.SmartFox; } }

        public AnswerNodeController activeNode;
        public UIUserItem uiUserItem;
        public bool CompletedState=false;
        /// <summary>
        /// Other code compares this with "bridge" to pick the large or the small Bible toggle.
        /// </summary>
        public string currentPosition="bridge";

        public EvleNexLoader Loader { get; private set; }
        public BridgePanelController BridgePanel { get { return bridgePanel; } }
        public ComparisonEnginePanelController ComparisonEnginePanel { get { return comparisonEnginePanel; } }

        public Camera ForegroundCamera { get { return foregroundCamera; } }

		public string CurrentChapterKey
		{
			// Returns null while no chapter has been stored.
			get { return PlayerPrefs.GetString(CurrentChapterPrefKey, null); }
			private set { PlayerPrefs.SetString(CurrentChapterPrefKey, value); }
		}

		public ActivityData CurrentActivity { get; private set; }



		private void Awake ()
		{
            instance = this;
			Loader = new EvleNexLoader();
			isLoadingChapter = false;
		}
		
		void Start ()
		{
            ShowBridgePanel(true);
			
			//Show hud
            UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.EvleNex;
		}
		
		private IEnumerator LoadUnlockedChaptersCoroutine()
		{
            yield return null;
            // Runs one frame after the bridge panel is shown, and only while it is still open.
            if(bridgePanel) bridgePanel.Initialize(laurentUIParent);
		}

		private IEnumerator LoadChapterCoroutine(ChapterDefinition chapter, bool forceDataRefresh)
		{
			if(chapter != null)
			{
				// LoadChapter starts this coroutine before assigning currentChapter, and the
				// coroutine runs to its first yield at once, so this compares with the chapter
				// loaded before; loading the same chapter again is skipped unless forceDataRefresh
				// is set.
				if(!forceDataRefresh && currentChapter == chapter)
				{
					yield break;
				}
				
				currentChapter = chapter;

				// Load chapter data; a null reply (request failed) leaves the panel as it is.
				ChapterData data = null;
				bool waiting = true;
				// waiting also ends when the request could not be sent.
				waiting = TAExtensionRequestUtility.GetRAChapterData(SmartFox, (ChapterData newData) => { data = newData; waiting = false; }, chapter.Key) && waiting;
				
				// Show bridge panel
				ShowBridgePanel(true);

				// Waits frame by frame until the reply callback or a failed send clears the flag.
				while(waiting)
				{
					yield return null;
				}

				if(data == null || data.ChapterDefinition == null)
				{
					Debug.LogError("[RES.OVERWATCH] Failed to load chapter " + chapter.Key);
					yield break;
				}

                if(BridgeController.Instance != null)
                    BridgeController.Instance.SetChapter(data.ChapterDefinition);
				
				// Pair each of the user's activities with its definition and list them on the bridge
				List<ActivityData> activities = new List<ActivityData>();
				// User activities whose key has no main activity definition in the chapter are
				// left off the list.
				foreach(UserActivityData userActivity in data.MainUserActivities)
				{
					ActivityDefinition definition;
					if(data.ChapterDefinition.TryGetMainActivity(userActivity.Key, out definition))
					{
						activities.Add(new ActivityData(definition, userActivity));
					}
				}

				if(bridgePanel) bridgePanel.ShowActivities(activities);
			}
		}
		
		private void ShowComparisonEnginePanel(bool show, ActivityData activity)
		{
			// Always hide the bridge panel
			if(bridgePanel) bridgePanel.Hide();
			// Cleared even when show is false, so the bridge comes back only through
			// ShowBridgePanel.
			bridgePanel = null;

			// If we're not changing state, then we're done
			if(show == (comparisonEnginePanel != null)) return;
			
			// Shwo the show/hide the panel as desired
			if(show)
			{
				comparisonEnginePanel = UIGamePanelManager.Instance.Show<ComparisonEnginePanelController>(false);
				ComparisonEnginePanel.ShowEngine(activity);
			}
			else
			{
				if(comparisonEnginePanel) comparisonEnginePanel.Hide();
				comparisonEnginePanel = null;
			}
		}
		

		
		
		public void LoadChapter(ChapterDefinition chapter, bool forceDataRefresh = false)
		{
			if(chapter == null) return;

			StartCoroutine(LoadChapterCoroutine(chapter, forceDataRefresh));
			
			// Store chapter and advance chapter progress
			CurrentChapterKey = chapter.Key;

			currentChapter = chapter;
		}

		public void ShowBridgePanel(bool show)
		{
			// If we changing state, then hide engine
			if(comparisonEnginePanel) comparisonEnginePanel.Hide();
			comparisonEnginePanel = null;

			// If we're not changing state, then we're done
			if(show == (bridgePanel != null)) return;
			
			// Show/hide the panel as desired
			if(show)
			{
				bridgePanel = UIGamePanelManager.Instance.Show<BridgePanelController>(false);
				StartCoroutine(LoadUnlockedChaptersCoroutine());
			}
			else
			{
				if(bridgePanel) bridgePanel.Hide();
				bridgePanel = null;
			}
		}
		
		public void ChangeActivity(ActivityData activity)
		{
			if(activity == null) return;

			CurrentActivity = activity;
			
			switch(activity.ActivityDefinition.ActivityType)
			{
			case ActivityType.ComparisonEngine:
				ShowComparisonEnginePanel(true, activity);
				break;
			case ActivityType.Workbook:
				// The workbook URL opens outside the app; nothing happens if the definition is not
				// a WorkbookDefinition.
				if(activity.ActivityDefinition as WorkbookDefinition != null)
				{
					WorkbookDefinition workbook = activity.ActivityDefinition as WorkbookDefinition;
					Application.OpenURL(workbook.Url);
				}
				break;
			case ActivityType.ActionLearning:
                    //Action learning
				ActionLearningPanel ActionLearning = UIGamePanelManager.Instance.Show<ActionLearningPanel>(false);
				ActionLearning.panel.depth = 101;
				break;
			default:
				// Fact or fiction and theme activities, like any other type not listed, throw
				// here.
				throw new NotSupportedException();
			}
		}
		
		public void CompleteActivity(ActivityData activity, System.Action onComplete = null)
		{
			// Returns without rewarding or reporting if the activity or either of its parts is
			// missing.
			if(activity == null || activity.ActivityDefinition == null || activity.UserActivity == null) return;
			
			bool showComplete = true;

			switch(activity.ActivityDefinition.ActivityType)
			{
			case ActivityType.ComparisonEngine:
				if(ComparisonEnginePanel != null)
				{
					ComparisonEnginePanel.Hide();
				}

				break;
			case ActivityType.Workbook:
				showComplete = false;
				break;
			default:
				// Only comparison engine and workbook activities can be completed here; any other
				// type throws before rewards are granted.
				throw new NotSupportedException();
			}

			// Rewards are added locally before the server is told, and the request below does not
			// take them back if it fails.
			Item.ItemManager.Instance.AddPackage(activity.ActivityDefinition.Rewards);

			if(showComplete)
			{
				ActivityCompletePanel panel = UIGamePanelManager.Instance.Show<ActivityCompletePanel>(false);
				
				panel.Populate(activity.ActivityDefinition.Rewards, () => 
				               {
						
					ShowBridgePanel(true);
					// Forcing a refresh reloads the same chapter, so its tiles pick up the new
					// completed state.
					LoadChapter(currentChapter, true);
					panel.Hide();
				});
			}
			// Mark data as complete and update on server
			activity.UserActivity.MarkAsComplete();
            
            // onComplete runs only when the server confirms the update; a failure is only logged.
            TAExtensionRequestUtility.UpdateRAUserActivity(SmartFox, (bool r) => 
            {
                if(!r)
                {
                    Debug.LogError("[RES.OVERWATCH] Failed to tell server that activity " + 
                        activity.ActivityDefinition.Key + " is complete");
                }
                else if (onComplete != null)
                {
                    onComplete();
                }
            }, activity.UserActivity);
		}
		
		public static Bundles.BundleKey CreateAcademyBundleKey()
		{
			return new Bundles.BundleKey(Bundles.BundleType.EvleNex, "Academy");
		}
	}
}
