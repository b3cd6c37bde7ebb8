/*
 * Level-up popup. Populate fills the level number and rewards. Show starts the reward layout, a
 * delayed hide collider, a repeating tween, the RP bar animation, a sound and a room lock, and
 * Hide undoes the lock, collider and bar animation. CalculateTimeToHide adds three seconds, so the
 * manager waits longer before showing the next stacked panel.
 */
using UnityEngine;
using System.Collections;

public class UILevelUpPanel : UIGamePanel {

    [SerializeField]
    private UITweener loopingTween;

    [SerializeField]
    private UILabel levelNumberLabel;

    [SerializeField]
    private UIQuestRewardsManager rewardManager;

    [SerializeField]
    private GameObject newRecipesParent = null;

    [SerializeField]
    private Collider hideCollider = null;

    [SerializeField]
    private float delayBetweenLoopingTween = 5f;

    [SerializeField]
    private float delayUntilHideColliderActivates = 2f;

    /// <summary>
    /// Keeps the hide collider off for delayUntilHideColliderActivates seconds, 2 by default, so
    /// the panel can't be dismissed through it right away. A delay of zero or less enables it
    /// immediately.
    /// </summary>
    private IEnumerator ActivateHideColliderCoroutine() {
        if (delayUntilHideColliderActivates > 0) {
            yield return new WaitForSeconds(delayUntilHideColliderActivates);
        }

        if (hideCollider) {
            hideCollider.enabled = true;
        }
    }

    /// <summary>
    /// Replays the tween from the start every Duration plus delayBetweenCycles seconds until the
    /// panel starts hiding. For example, a 1 second tween with the default 5 second delay first
    /// plays after 5 seconds, then every 6.
    /// </summary>
    private IEnumerator AnimateLoopCoroutine(UITweener loopingTween, float delayBetweenCycles) {
        yield return new WaitForSeconds(delayBetweenCycles);
        while (!IsHiding) {
            loopingTween.ResetToBeginning();
            loopingTween.PlayForward();
            yield return new WaitForSeconds(loopingTween.Duration + delayBetweenCycles);
        }
    }

    public override void Show() {
        base.Show();

		rewardManager.CenterRewards();
        rewardManager.RefreshItemRewards();

        if (hideCollider) {
            hideCollider.enabled = false;
            StartCoroutine(ActivateHideColliderCoroutine());
        }

        StartCoroutine(AnimateLoopCoroutine(loopingTween, delayBetweenLoopingTween));
        UIGamePanelManager.Instance.TheHUD.UIRPBar.AnimateToLevelUp(base.Show);

        AR_AudioManager.Instance.PlayUIAudio("LevelUp"); 
        // Paired with UnlockRoom in Hide.
        Singleton<GameCore>.Instance.LockRoom();
    }

    public override void Hide() {
        Singleton<GameCore>.Instance.UnlockRoom();
        if (hideCollider) {
            hideCollider.enabled = false;
        }

        UIGamePanelManager.Instance.TheHUD.UIRPBar.AnimateFromlevelUp();
        AR_AudioManager.Instance.PlayUIAudio("LevelUpOut"); 
        base.Hide();
    }

    public override float CalculateTimeToHide() {
        return base.CalculateTimeToHide() + 3f;
    }

    public void Populate(int levelId, Item.Package package) {
        
        if (levelNumberLabel != null) {
            levelNumberLabel.text = levelId.ToString();
        }

        // With no rewards the new-recipes section is hidden; with rewards it is left in its
        // current state.
        if (package != null && !package.IsEmpty()) {
            rewardManager.Populate(package);
        }
        else {
            newRecipesParent.SetActive(false);
        }
    }
}
