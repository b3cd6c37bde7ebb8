using System.Collections;
using Sfs2X;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
	/// <summary>
	/// The learning machine panel. A chapter key put in its keyhole loads that chapter: the header
	/// shows the chapter's name, each of the user's activities gets a card and each tool those
	/// activities need gets a button at the side. A card opens its activity; completing the activity
	/// grants its rewards once and tells the server, and the activities it opens get their cards.
	/// </summary>
	public class LearningMachineController : UIGamePanel
	{
		public static LearningMachineController Instance { get; private set; }

		[SerializeField] LearningMachineHeaderController header;
		[SerializeField] LearningMachineKeyHole keyHole;
		[SerializeField] GameObject activityParent;
		[SerializeField] LearningMachineEngineActivityController activityPrefab;
		[SerializeField] GameObject[] activityPipes;
		[SerializeField] float gapBetweenActivities = 300f;
		[SerializeField] GameObject toolParent;
		[SerializeField] LearningMachineToolController toolPrefab;
		[SerializeField] float gapBetweenTools = -150f;

		private ChapterData chapter;
		private List<ActivityData> activities = new List<ActivityData>();
		private Dictionary<string, LearningMachineEngineActivityController> activityCards = new Dictionary<string, LearningMachineEngineActivityController>();

		public Dictionary<ToolType, LearningMachineToolController> LearningMachineTools { get; private set; }
		public ComparisonEnginePanelController ComparisonEnginePanel { get; private set; }
		public ActivityData CurrentActivity { get; private set; }
		public bool IsChapterLoaded { get { return chapter != null; } }

		private SmartFox SmartFox { get { return Singleton<GameCore>.Instance.SmartFox; } }

		void Awake()
		{
			Instance = this;
			LearningMachineTools = new Dictionary<ToolType, LearningMachineToolController>();
		}

		void OnDestroy()
		{
			if(Instance == this) Instance = null;
		}

		public void LoadMachine(string chapterKey)
		{
			StartCoroutine(LoadMachineCoroutine(chapterKey));
		}

		private IEnumerator LoadMachineCoroutine(string chapterKey)
		{
			ChapterData data = null;
			bool waiting = true;
			// waiting also ends when the request could not be sent.
			waiting = TAExtensionRequestUtility.GetRAChapterData(SmartFox, (ChapterData newData) => { data = newData; waiting = false; }, chapterKey) && waiting;
			while(waiting)
			{
				yield return null;
			}

			if(data == null || data.ChapterDefinition == null)
			{
				Debug.LogError("[RES.LEARNINGMACHINE] Failed to load chapter " + chapterKey);
				if(keyHole) keyHole.Reset();
				yield break;
			}

			chapter = data;
			if(header) header.Populate(data.ChapterDefinition);

			// Each of the user's activities is paired with its definition, in the user data's order.
			activities.Clear();
			foreach(UserActivityData userActivity in data.MainUserActivities)
			{
				ActivityDefinition definition;
				if(data.ChapterDefinition.TryGetMainActivity(userActivity.Key, out definition))
				{
					activities.Add(new ActivityData(definition, userActivity));
				}
			}

			for(int i = 0; i < activities.Count; i++)
			{
				AddActivityCard(activities[i], i);
				AddTool(activities[i].ActivityDefinition);
			}
		}

		private void AddActivityCard(ActivityData activity, int index)
		{
			GameObject go = NGUITools.AddChild(activityParent, activityPrefab.gameObject);
			go.name = activity.ActivityDefinition.Key;
			LearningMachineEngineActivityController card = go.GetComponent<LearningMachineEngineActivityController>();
			card.Populate(activity, activity.UserActivity.IsComplete);
			card.TweenIn(new Vector3(index * gapBetweenActivities, 0f, 0f), (activityPipes != null && index < activityPipes.Length) ? activityPipes[index] : null, index * 0.2f);
			activityCards[activity.ActivityDefinition.Key] = card;
		}

		/// <summary>
		/// One button per tool type; activities that need no tool add none.
		/// </summary>
		private void AddTool(ActivityDefinition definition)
		{
			if(definition.ToolType == ToolType.None || LearningMachineTools.ContainsKey(definition.ToolType)) return;

			GameObject go = NGUITools.AddChild(toolParent, toolPrefab.gameObject);
			go.name = definition.ToolType.ToString();
			go.transform.localPosition = new Vector3(0f, LearningMachineTools.Count * gapBetweenTools, 0f);
			LearningMachineToolController tool = go.GetComponent<LearningMachineToolController>();
			tool.Populate(definition);
			LearningMachineTools.Add(definition.ToolType, tool);
		}

		public void OpenActivity(ActivityData activity)
		{
			if(activity == null || activity.ActivityDefinition == null) return;

			CurrentActivity = activity;

			switch(activity.ActivityDefinition.ActivityType)
			{
			case ActivityType.ComparisonEngine:
				ComparisonEnginePanel = UIGamePanelManager.Instance.Show<ComparisonEnginePanelController>(false);
				ComparisonEnginePanel.ShowEngine(activity);
				break;
			case ActivityType.Workbook:
				Application.OpenURL(((WorkbookDefinition)activity.ActivityDefinition).Url);
				break;
			case ActivityType.ActionLearning:
				UIGamePanelManager.Instance.Show<ActionLearningPanel>(false);
				break;
			case ActivityType.FictionEngine:
				FictionEnginePanel fictionPanel = UIGamePanelManager.Instance.Show<FictionEnginePanel>(false);
				fictionPanel.SetCompletedState(activity.UserActivity != null && activity.UserActivity.IsComplete);
				fictionPanel.ShowEngine(((FictionEngineDefinition)activity.ActivityDefinition).fictionData);
				break;
			case ActivityType.ThemeMachine:
				UIGamePanelManager.Instance.Show<ThemeMachineController>(false).ShowMachine(activity);
				break;
			}
		}

		/// <summary>
		/// Completes the open activity: its engine panel closes and, the first time only, its rewards
		/// are granted and shown.
		/// </summary>
		public void CompleteCurrentActivity()
		{
			ActivityData activity = CurrentActivity;
			if(activity == null || activity.UserActivity == null) return;

			if(ComparisonEnginePanel)
			{
				ComparisonEnginePanel.Hide();
				ComparisonEnginePanel = null;
			}

			if(!activity.UserActivity.IsComplete && activity.ActivityDefinition.Rewards != null)
			{
				Item.ItemManager.Instance.AddPackage(activity.ActivityDefinition.Rewards);
				ActivityCompletePanel panel = UIGamePanelManager.Instance.Show<ActivityCompletePanel>(false);
				panel.Populate(activity.ActivityDefinition.Rewards, () => panel.Hide());
			}

			MarkAsComplete(activity, null);
		}

		/// <summary>
		/// Marks the activity with the given key complete (an empty key: the first incomplete one),
		/// without rewards, so the next one opens. onComplete runs once the server accepts.
		/// </summary>
		public void UnlockNextActivity(string activityKey, System.Action onComplete)
		{
			ActivityData activity = activities.Find(a => string.IsNullOrEmpty(activityKey)
				? a.UserActivity != null && !a.UserActivity.IsComplete
				: a.ActivityDefinition.Key == activityKey);

			if(activity == null || activity.UserActivity == null)
			{
				Debug.Log("[RES.LEARNINGMACHINE] No activity to unlock");
				return;
			}

			MarkAsComplete(activity, onComplete);
		}

		private void MarkAsComplete(ActivityData activity, System.Action onComplete)
		{
			activity.UserActivity.MarkAsComplete();

			LearningMachineEngineActivityController card;
			if(activityCards.TryGetValue(activity.ActivityDefinition.Key, out card) && card)
			{
				card.SetComplete();
			}

			TAExtensionRequestUtility.UpdateRAUserActivity(SmartFox, (bool r) =>
			{
				if(!r)
				{
					Debug.LogError("[RES.LEARNINGMACHINE] Failed to tell server that activity " + activity.ActivityDefinition.Key + " is complete");
				}
				else
				{
					LoadNextActivities(activity);
					if(onComplete != null) onComplete();
				}
			}, activity.UserActivity);
		}

		/// <summary>
		/// The activities that the completed one opens get their cards and tools.
		/// </summary>
		private void LoadNextActivities(ActivityData completed)
		{
			TAExtensionRequestUtility.GetNextRAActivities(SmartFox, (List<ActivityData> next) =>
			{
				if(next == null) return;

				foreach(ActivityData activity in next)
				{
					if(activity == null || activity.UserActivity == null || activityCards.ContainsKey(activity.ActivityDefinition.Key)) continue;

					activities.Add(activity);
					AddActivityCard(activity, activities.Count - 1);
					AddTool(activity.ActivityDefinition);
				}
			}, chapter.ChapterDefinition, completed.ActivityDefinition.Key);
		}
	}
}
