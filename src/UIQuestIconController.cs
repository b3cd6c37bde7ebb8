/*
 * Drives one HUD quest icon. Generate shows it for a quest, loads the quest's icon and may play a
 * "new" effect. RefreshMode decides what a click does and whether an NPC or locked icon is shown,
 * and OnClick runs the delegate mapped to that action. The effect coroutines wait until the HUD's
 * quest icon bar is showing, and stop if Hide cleared Quest in the meantime.
 */
using System;
using System.Collections;
using Bundles;
using QuestSystem;
using UnityEngine;

public class UIQuestIconController : MonoBehaviour
{
	public UITexture questIcon;
	public UITexture npcIcon;
	public AnimationClip updatedClip;
	public GameObject effectsContainer;
	public GameObject newEffects;
	public GameObject updatedEffects;
	public TweenPosition tweenInOut;

    [SerializeField]
    private Texture2D lockedQuestIcon;

    private UITweener[] newTweens;
    private UITweener[] updatedTweens;

    public Color glowColorPurple;
    public Color glowColorGold;
    public UISprite glowEffects;

    /// <summary>
    /// None means clicking the icon does nothing.
    /// </summary>
    public enum QuestIconAction
    {
        None = -1,
        ShowDetails,
        ShowPaywall,
        ShowTeaser,
        ShowTransition
    }
    
    public Quest Quest { get; private set; }
    private QuestIconAction action = QuestIconAction.None;

    /// <summary>
    /// Only ShowDetails uses the quest passed in; the episode panels are filled from QuestManager's
    /// next episode instead.
    /// </summary>
    private System.Collections.Generic.Dictionary<QuestIconAction, Action<Quest>> clickActions = new System.Collections.Generic.Dictionary<QuestIconAction, Action<Quest>>
    {
        { QuestIconAction.ShowDetails, q =>
        {
            UISideQuestPanel panel = UIGamePanelManager.Instance.Show<UISideQuestPanel>(false);
            panel.Initialise(q);
        }},
        { QuestIconAction.ShowPaywall, q =>
        {
            UIGamePanelManager.Instance.Show<UIEpisodePaywallPanel>(false);
        }},
        { QuestIconAction.ShowTeaser, q =>
        {
            UIEpisodeTeaserPanel panel = UIGamePanelManager.Instance.Show<UIEpisodeTeaserPanel>(false);
            panel.Populate(QuestManager.Instance.NextEpisode);
        }},
        { QuestIconAction.ShowTransition, q =>
        {
            UIEpisodeTransitionPanel panel = UIGamePanelManager.Instance.Show<UIEpisodeTransitionPanel>(false);
            panel.Populate(QuestManager.Instance.NextEpisode);
        }}
    };

    /// <summary>
    /// Tutorial mode also plays the updated effect before tinting the glow purple.
    /// </summary>
    public void SetGlowColor(bool tutorialMode)
    {
        if (tutorialMode)
        {
            ShowUpdatedEffect();
            glowEffects.color = glowColorPurple;
        }
        else
        {
            glowEffects.color = glowColorGold;
        }
    }

	public void Hide()
	{
		tweenInOut.PlayReverse();

		Quest = null;
		HideEffects();
	}

	/// <summary>
	/// Only a different quest resets effects and reloads icons; calling again with the same quest
	/// just replays the slide-in tween.
	/// </summary>
	public void Generate(Quest q, bool isNew)
	{
		tweenInOut.PlayForward();

		if (Quest != q)
		{
			HideEffects();

			BundleKey key = Quest.CreateIconBundleKey(q.QuestKey);
	        StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(questIcon, key));

	        // Quest still holds the previous quest here, so a main quest replacing another quest
	        // counts as new, as does isNew. Resetting action to None keeps RefreshMode from also
	        // playing the updated effect.
	        if (isNew || (Quest != null && q.QuestType == QuestType.MAIN))
	        {
	            StartCoroutine(ShowNewEffectCoroutine());
	            action = QuestIconAction.None;
	        }

			Quest = q;
			// Forced so the NPC or locked icon is set even when the new action equals the old one.
			RefreshMode(true);
		}
	}

    private IEnumerator ShowNewEffectCoroutine()
    {
        yield return StartCoroutine(WaitForQuestIcons());

        //abandon mission if quest is hidden before this can complete
        if (Quest == null)
        {
            yield break;
        }

        effectsContainer.SetActive(true);
        newEffects.SetActive(true);
        animation.Play("QuestIconUpdated");

        // Tweens are looked up once, from the first UILabel under the effect, and reset before
        // each play so a replay starts from the beginning.
        if (newTweens == null)
        {
            newTweens = newEffects.GetComponentInChildren<UILabel>().GetComponents<UITweener>();
        }

        ResetNewTweens();

	    for (int i = 0; i < newTweens.Length; ++i)
	    {
            newTweens[i].PlayForward();
	    }
    }

    public void ShowUpdatedEffect()
    {
        // Skipped while the new effect is active, so the two effects are not shown together.
        if (!newEffects.activeSelf)
        {
            StartCoroutine(ShowUpdatedEffectCoroutine());
        }
    }

    private IEnumerator ShowUpdatedEffectCoroutine()
    {
        yield return StartCoroutine(WaitForQuestIcons());

        //abandon mission if quest is hidden before this can complete
        if (Quest == null)
        {
            yield break;
        }

        effectsContainer.SetActive(true);
        updatedEffects.SetActive(true);
        animation.Play("QuestIconUpdated");

        if (updatedTweens == null)
        {
            updatedTweens = updatedEffects.GetComponentInChildren<UILabel>().GetComponents<UITweener>();
        }

        ResetUpdatedTweens();

        for (int i = 0; i < updatedTweens.Length; ++i)
        {
            updatedTweens[i].PlayForward();
        }
    }

    /// <summary>
    /// Polls each frame until the HUD exists and both it and its quest icon bar are showing, then
    /// waits another 0.1 seconds.
    /// </summary>
    private IEnumerator WaitForQuestIcons()
    {
        while (!UIGamePanelManager.Instance.TheHUD || !UIGamePanelManager.Instance.TheHUD.IsShowing || !UIGamePanelManager.Instance.TheHUD.UIQuestIcons.isShowing)
        {
            yield return 0;
        }

        yield return new WaitForSeconds(0.1f);
    }

    private void ResetNewTweens()
    {
        if (newTweens != null)
        {
            for (int i = 0; i < newTweens.Length; ++i)
            {
                newTweens[i].ResetToBeginning();
            }
        }
    }

    private void ResetUpdatedTweens()
    {
        if (updatedTweens != null)
        {
            for (int i = 0; i < updatedTweens.Length; ++i)
            {
                updatedTweens[i].ResetToBeginning();
            }
        }
    }

	private void HideEffects()
	{
        ResetNewTweens();
        ResetUpdatedTweens();
		newEffects.SetActive(false);
		updatedEffects.SetActive(false);
		effectsContainer.SetActive( false );
	}

	/// <summary>
	/// NGUI click message; notifies the HUD of the click before running the mapped action, then
	/// clears the effects.
	/// </summary>
	private void OnClick()
	{
        if(action != QuestIconAction.None)
        {
            UIGamePanelManager.Instance.TheHUD.UIQuestIcons.UpdateQuest(UIQuestHUDPopup.QuestState.QuestClicked);
            clickActions[action](Quest);
            HideEffects();
        }
	}

    /// <summary>
    /// Requires Quest to be set. A main quest that ends an episode goes to the teaser if the next
    /// episode is inactive, the paywall if the player lacks that episode, otherwise the transition;
    /// other locked main quests get the paywall; unlocked main quests and all other quest types
    /// show details.
    /// </summary>
    public void RefreshMode(bool force = false)
    {
        QuestIconAction originalAction = action;

        if(Quest.QuestType == QuestType.MAIN)
        {
            if(Quest.IsEndEpisodeQuest)
            {
                var nextEpisode = QuestManager.Instance.NextEpisode;
                if(nextEpisode.IsActive == false)
                {
                    action = QuestIconAction.ShowTeaser;
                }
                else if(!Singleton<PermissionManager>.Instance.HasEpisode(nextEpisode.Code))
                {
                    action = QuestIconAction.ShowPaywall;
                }
                else
                {
                    action = QuestIconAction.ShowTransition;
                }
            }
            else if(Quest.CheckIsLocked())
            {
                action = QuestIconAction.ShowPaywall;
            }
            else
            {
                action = QuestIconAction.ShowDetails;
            }
        }
        else
        {
            action = QuestIconAction.ShowDetails;
        }

        // Without force, an unchanged action leaves the icons as they are.
        if(!force && action == originalAction)
        {
            return;
        }

        switch(action)
        {
            case QuestIconAction.ShowDetails:
            case QuestIconAction.ShowTransition:
            {
                if(Quest.GiverKey != null)
                {
                    BundleKey iconKey = new BundleKey(BundleType.NPC, Quest.GiverKey, "ICN");
                    StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(npcIcon, iconKey));
                    questIcon.gameObject.SetActive(true);
                }

                break;
            }

            case QuestIconAction.ShowPaywall:
            case QuestIconAction.ShowTeaser:
            {
                npcIcon.mainTexture = lockedQuestIcon;
                questIcon.gameObject.SetActive(false);

                break;
            }
        }

        // A change from an earlier real action, e.g. ShowPaywall to ShowDetails, plays the updated
        // effect; the first assignment after Generate does not.
        if(originalAction != QuestIconAction.None)
        {
            ShowUpdatedEffect();
        }
    }
}
