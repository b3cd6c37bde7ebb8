/*
 * Displays one quest on the board. Initialise stores the quest and the press callback, then fills
 * the title, starts downloads of the quest and giver icons, and shows a padlock, level and grey
 * overlay if the prerequisites are not met. Ready turns true once both icons have arrived or were
 * skipped, and Place reveals the widget with its tween and a sound.
 */
using System;
using QuestSystem;
using Requests;

public class UIBoardWidget : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject visualGroup;

	public UILabel QuestTitleLabel;
	public UITexture NPCGiverIconSwatch;
	public UITexture QuestIconSwatch;

	public UISprite PadlockSprite;
	public UILabel LevelLabel;

	public UISprite GreyedOutSprite;
	public UITweener tweenOn;

	private bool questIconLoaded;
	private bool npcIconLoaded;

	private Action<UIBoardWidget> OnPress;
	private Quest quest;
	public bool Ready
	{
		get
		{
			// A missing key sets its flag at once, so a quest with neither key is ready right
			// after Initialise.
			return questIconLoaded && npcIconLoaded;
		}
	}
	public Quest Quest
	{
		get
		{
			return quest;
		}
	}

	public void Press ()
	{
		if (OnPress != null)
		{
			OnPress (this);
		}
	}

	#region Set up Widget

	public void Initialise (Quest quest, Action<UIBoardWidget> onPress)
	{
		this.quest = quest;
		OnPress = onPress;

		PopulateWithQuestContent ();
	}

	public void PopulateWithQuestContent ()
	{
		QuestTitleLabel.text = quest.name;

		if (quest.key != null)
		{
			// Downloads run as coroutines on this widget, so the icon and its flag are set only
			// when the bundle callback runs.
			StartCoroutine (Bundles.BundleManager.Instance.DownloadAndDo<UnityEngine.Texture2D> (new Bundles.BundleKey (Bundles.BundleType.Quest, quest.key, "ICN"), delegate(UnityEngine.Texture2D x)
			{
				QuestIconSwatch.mainTexture = x;
				questIconLoaded = true;
			}, RequestType.UITextureBundleDefault, false));
		}
		else
		{
			questIconLoaded = true;
		}

		if (quest.GiverKey != null)
		{
			StartCoroutine (Bundles.BundleManager.Instance.DownloadAndDo<UnityEngine.Texture2D> (new Bundles.BundleKey (Bundles.BundleType.NPC, quest.GiverKey, "ICN"), delegate(UnityEngine.Texture2D x)
			{
				NPCGiverIconSwatch.mainTexture = x;
				npcIconLoaded = true;
			}, RequestType.UITextureBundleDefault, false));
		}
		else
		{
			npcIconLoaded = true;
		}

		// The lock visuals are only switched on here, never off.
		if (!QuestManager.Instance.MeetsPrerequisites (quest, false, false, true))
		{
			PadlockSprite.gameObject.SetActive (true);
			LevelLabel.text = QuestManager.Instance.GetQuestPrereqLevel (quest).ToString ();
			GreyedOutSprite.gameObject.SetActive (true);
		}
	}

	#endregion

	#region Life Cycle Methods
	public void Place ()
	{
		visualGroup.SetActive (true);
		tweenOn.gameObject.SetActive (true);
		AR_AudioManager.Instance.PlayUIAudio ("MissionBoardPlaceWidget", string.Empty, false, 0f);
	}

	public void Remove ()
	{
	}
	#endregion
}
