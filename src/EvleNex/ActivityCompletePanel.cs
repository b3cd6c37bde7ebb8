/*
 * Reward popup shown when an activity finishes. Populate fills the RP and Aether labels and the
 * first non-null package item, and stores a close callback. On Start the hide collider is switched
 * off and turned back on after a delay, and a looping tween replays until the panel begins hiding.
 * Closing runs the callback, then Hide destroys the panel's object and plays the exit sound.
 */
using System.Collections;
using UnityEngine;

namespace EvleNex
{
	public class ActivityCompletePanel : UIGamePanel
	{
		private const string RpLabelSuffix = "";
		private const string AetherLabelSuffix = "";

		[SerializeField] private UITweener loopingTween;
		[SerializeField] private UILabel rpLabel;
		[SerializeField] private UILabel aetherLabel;
		[SerializeField] private UIUserItem userItem;
		[SerializeField] private Collider hideCollider;

        private System.Action onClose;
        [SerializeField] private float delayUntilHideColliderActivates = 2f;
		[SerializeField] private float delayBetweenLoopingTween = 5f;

		public override void Show()
		{
			base.Show();
			AR_AudioManager.Instance.PlayUIAudio("LevelUp");
		}


		public override void Hide()
		{
			NGUITools.Destroy(gameObject);
			AR_AudioManager.Instance.PlayUIAudio("LevelUpOut");
			base.Hide();
		}

		private void Start()
		{
			if (hideCollider)
			{
				hideCollider.enabled = false;
                StartCoroutine(ActivateHideColliderCoroutine());
			}

            StartCoroutine(AnimateLoopCoroutine(loopingTween, delayBetweenLoopingTween));
		}

        public void Populate(Item.Package package, System.Action onClose)
		{
			if (package != null)
			{
				Item.PackageItem uiItem = null;

				// The first non-null entry wins; if every entry is null, uiItem stays null and no
				// item is shown.
				foreach (Item.PackageItem i in package.Items)
				{
					uiItem = i;
					if (uiItem != null)
					{
						break;
					}
				}

				UpdateRpLabel(package.RP);
				UpdateAetherLabel(package.Aether);

				if (uiItem != null)
				{
					UpdateItem(uiItem.ToUserItem());
				}
			}

            this.onClose = onClose;
		}

        /// <summary>
        /// Keeps the hide collider off for delayUntilHideColliderActivates seconds; a zero or
        /// negative delay turns it back on at once, still inside Start.
        /// </summary>
        private IEnumerator ActivateHideColliderCoroutine()
        {
            if (delayUntilHideColliderActivates > 0.0f)
            {
                yield return new WaitForSeconds(delayUntilHideColliderActivates);
            }

            // Checked again because the collider may have been destroyed during the wait.
            if (hideCollider)
            {
                hideCollider.enabled = true;
            }
        }

		private IEnumerator AnimateLoopCoroutine(UITweener loopingTween, float delayBetweenCycles)
		{
            yield return new WaitForSeconds(delayBetweenCycles);

            Debug.Log("Animate loop coroutine running");						
			while(!IsHiding)
			{
				loopingTween.ResetToBeginning();
				loopingTween.PlayForward();
                Debug.Log("Calling play forward on looping tween");
				// Each cycle waits the tween length plus the gap, so a 1s tween with a 5s gap
				// restarts every 6s; IsHiding is only checked between these waits.
				yield return new WaitForSeconds(loopingTween.Duration + delayBetweenCycles);
			}
		}

		private void UpdateRpLabel(int rpValue)
		{
			// Unassigned labels or item widget are skipped, so the panel works with any subset of
			// them assigned.
			if (!rpLabel)
			{
				return;
			}

			rpLabel.text = string.Format("{0} {1}", rpValue, RpLabelSuffix);
		}

		private void UpdateAetherLabel(int aetherValue)
		{
			if (!aetherLabel)
			{
				return;
			}

			aetherLabel.text = string.Format("{0} {1}", aetherValue, AetherLabelSuffix);
		}

		private void UpdateItem(Item.UserItem ui)
		{
			if (!userItem)
			{
				return;
			}

			userItem.SetItem(ui, false, false, Requests.RequestType.UITextureBundleCritical);
		}

		public void OnCloseButtonPress()
		{
            Debug.Log("Activity Complete panel close");
            // The callback runs before Hide, while the panel object still exists.
            if (onClose != null)
			{
				onClose();
			}

			Hide();
		}
	}
}
