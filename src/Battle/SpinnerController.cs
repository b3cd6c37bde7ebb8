/*
 * Runs the battle spinner UI. Show builds one wedge object per SpinnerData wedge. Then, on each
 * frame while running, the hand turns, the wedges are redrawn, and the code waits for a key press.
 * On a press, the first wedge that contains the hand's angle goes to the outcome listener. A
 * coroutine then stops the spin, waits 0.65 seconds, hides the spinner and passes that wedge's
 * action type to the onHide callback. Reset runs from Awake and at the start of every Show; it
 * hides everything, destroys old wedges and randomises the hand.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

namespace Battle
{
    public class SpinnerController : MonoBehaviour
    {
        const string spinSound = "BattleSpinnerSpin";
        /// <summary>
        /// Passed to StopUIAudio when the spin sound is stopped after a pick.
        /// </summary>
        const float stopSpinDelayTime = 0.1f;
        const string inSound = "BattleSpinnerIn";

        [SerializeField]
        private GameObject parentObj;
        [SerializeField]
        private UITweener tweener;
        [SerializeField]
        private GameObject blocker;

        [SerializeField]
        private WedgeController wedgePrefab;
        [SerializeField]
        private GameObject wedgeEdge;

        [SerializeField]
        private HandController handController;

        [SerializeField]
        private BattleUISpinnerOutcomeListener spinnerListener;

        [SerializeField]
        private TweenAlpha MainSpinnerPanelAlphaTween;

        [SerializeField]
        public GameObject SmokeParticleSystem;

        public Transform SmokeParticleSystemPosition1;
        public Transform SmokeParticleSystemPosition2;

        /// <summary>
        /// Collected once in Awake from the children. Show turns their GameObjects on or off.
        /// </summary>
        CreateSparkEffect[] sparks;
        GameObject smokeSystemOne;
        GameObject smokeSystemTwo;
        /// <summary>
        /// The two smoke clones are created on the first StartSmoke call and reused afterwards.
        /// </summary>
        bool particleSystemGenerated = false;

        public List<ParticleSystem> BackgroundGlow;

        private SpinnerData data;
        /// <summary>
        /// Set by Show(bool). StopAndHideCoroutine clears it at once, so Update stops reading input
        /// before the delayed hide.
        /// </summary>
        private bool isRunning = false;
        /// <summary>
        /// Called with the picked action type when the spinner hides after a pick. Hide does not
        /// call it.
        /// </summary>
        private Action<string> onHide;

        /// <summary>
        /// Copied from data.Speed in Show, so later changes to data.Speed don't affect a spin
        /// already showing.
        /// </summary>
        private float currentSpeed;

        private List<WedgeController> wedges;

        private float currentWedgeAngle;
        private string lastActionType;

        void Awake()
        {
            // parentObj falls back to this GameObject when the inspector leaves it empty.
            if (!parentObj)
            {
                parentObj = gameObject;
            }

    		wedges = new List<WedgeController>();

            // Sparks and the wedges list must exist before Reset, because Reset's Show(false)
            // loops over sparks and ClearWedges loops over wedges.
            sparks = this.GetComponentsInChildren<CreateSparkEffect>();

    		Reset();
        }

        /// <summary>
        /// Reports whether both the wedge prefab and the hand controller are assigned, and logs an
        /// error when either is missing.
        /// </summary>
        private bool CheckComponents()
        {
            if (wedgePrefab && handController)
            {
                return true;
            }

            Debug.LogError("[BATTLE.SPINNER] Spinner won't work because wedge prefab and/or hand controller are not set in inspector");
            return false;
        }

    	void Update()
    	{
    		if (!isRunning)
    		{
    			return;
    		}

    		// The wedge edge shows only in Normal wedge mode.
    		this.wedgeEdge.SetActive(this.data.WedgeMode == SpinnerData.WedgeModeType.Normal);

    		this.handController.UpdateHand(this.currentSpeed, this.data.HandMode);

    		// Wedge object i is redrawn from data wedge i, which relies on the wedges list being
    		// built in the data's order. GetWedge gives a default wedge with zero angles for an
    		// index past the end of the data.
    		for (int i = 0; i < this.wedges.Count; i++)
    		{
    			var wedgeController = wedges[i];
    			if (wedgeController == null)
    			{
    				continue;
    			}
    			SpinnerWedgeData wedge = this.data.GetWedge(i);
    			wedgeController.UpdateWedge(wedge.StartAngle, wedge.EndAngle, this.data.WedgeMode);
    		}

    		// Any key or mouse button press this frame triggers a pick. Without one, the frame
    		// ends after redrawing.
    		if (!Input.anyKeyDown)
    		{
    			return;
    		}

    		for (int i = 0; i < this.wedges.Count; i++)
    		{
    			var wedgeController = wedges[i];
    			if (wedgeController == null)
    			{
    				continue;
    			}

    			// The first wedge that contains the hand's angle wins. If none does, the press is
    			// ignored and the spin goes on.
    			if (wedgeController.IsInWedge(this.handController.CurrentAngle))
    			{
                    spinnerListener.ShowOutcome(wedgeController);
    				// StartCoroutine runs the coroutine up to its first yield straight away, so
    				// isRunning is already false when Update returns, and later frames skip input.
    				StartCoroutine(StopAndHideCoroutine(wedgeController.ActionType));

    				return;
    			}
    		}
    	}

        public void Show(SpinnerData data, Action<string> onHide)
        {
            // Reset runs before the null check, so Show with null data only hides and clears the
            // spinner, and it keeps the previous data and callback.
            this.Reset();

            if (data == null)
            {
                return;
            }
            this.data = data;
            this.onHide = onHide;

            this.currentSpeed = data.Speed;

            if (data.Wedges != null)
            {
                foreach (var wedge in data.Wedges)
                {
                    this.AddWedge(wedge);
                }
            }

            // Starts the effects and audio and sets isRunning, so Update begins turning the hand
            // next frame.
            this.Show(true);
        }

        public void Hide()
        {
            this.Show(false);
        }

        /// <summary>
        /// Besides hiding, it restarts the panel alpha tween from its beginning and disables it,
        /// which undoes the fade played by FadeOutSprites.
        /// </summary>
        private void Reset()
        {
    		this.Show(false);

    		this.ClearWedges();

    		if (this.handController)
    		{
    			this.handController.ResetRotation();
    		}

            StartSmoke(false);

            this.MainSpinnerPanelAlphaTween.ResetToBeginning();
            this.MainSpinnerPanelAlphaTween.enabled = false;
        }

        /// <summary>
        /// On the first call it clones SmokeParticleSystem at two anchors and parents each clone
        /// under its anchor. Every call then plays or stops the ParticleSystem components on each
        /// clone's root object and sets emission to match.
        /// </summary>
        private void StartSmoke(bool start)
        {
            if (!particleSystemGenerated)
            {
                smokeSystemOne = Instantiate(SmokeParticleSystem) as GameObject;
                smokeSystemOne.transform.position = SmokeParticleSystemPosition1.transform.position;
                smokeSystemOne.transform.rotation = SmokeParticleSystemPosition1.rotation;
                smokeSystemOne.transform.parent = SmokeParticleSystemPosition1.transform;

                smokeSystemTwo = Instantiate(SmokeParticleSystem) as GameObject;
                smokeSystemTwo.transform.position = SmokeParticleSystemPosition2.transform.position;
                smokeSystemTwo.transform.rotation = SmokeParticleSystemPosition2.rotation;
                smokeSystemTwo.transform.parent = SmokeParticleSystemPosition2.transform;

                particleSystemGenerated = true;
            }

            if (smokeSystemOne != null && smokeSystemTwo != null)
            {
                if (start)
                {
                    foreach (ParticleSystem p in smokeSystemOne.GetComponents<ParticleSystem>())
                    {
                        p.Play();
                        p.enableEmission = true;
                    }

                    foreach (ParticleSystem p in smokeSystemTwo.GetComponents<ParticleSystem>())
                    {
                        p.Play();
                        p.enableEmission = true;
                    }
                }
                else
                {
                    foreach (ParticleSystem p in smokeSystemOne.GetComponents<ParticleSystem>())
                    {
                        p.Stop();
                        p.enableEmission = false;
                    }

                    foreach (ParticleSystem p in smokeSystemTwo.GetComponents<ParticleSystem>())
                    {
                        p.Stop();
                        p.enableEmission = false;
                    }
                }
            }
        }

        /// <summary>
        /// With a tweener assigned, the spinner animates in or out and the blocker follows the show
        /// state. parentObj is switched on or off directly only when there is no tweener.
        /// </summary>
        private void Show(bool show)
        {
            foreach (ParticleSystem background in BackgroundGlow)
            {
                if (show)
                {
                    background.Play();
                }
                else
                {
                    background.Stop();
                }
            }

            for (int i = 0; i < sparks.Length; i++)
            {
                sparks[i].gameObject.SetActive(show);
            }

            StartSmoke(show);

            if (tweener != null)
            {
                if (show)
                {
                    tweener.PlayForward();
                }
                else
                {
                    tweener.PlayReverse();
                }

                if (blocker != null)
                {
                    blocker.SetActive(show);
                }
            }
            else if (parentObj != null)
            {
                parentObj.SetActive(show);
            }

            // Both the spin sound and the in sound start on show, but only the spin sound is
            // stopped on hide.
            if (show)
            {
                AR_AudioManager.Instance.PlayUIAudio(spinSound, string.Empty, false, 0f);
                AR_AudioManager.Instance.PlayUIAudio(inSound, string.Empty, false, 0f);
            }
            else
            {
                AR_AudioManager.Instance.StopUIAudio(spinSound, 0f);
            }

            isRunning = show;
        }

        private void ClearWedges()
        {
            foreach (WedgeController wedge in wedges)
            {
                Destroy(wedge.gameObject);
            }
            wedges.Clear();
        }

        /// <summary>
        /// Instantiates one wedge object from the prefab. The wedge is added only when its start
        /// and end angles are not approximately equal.
        /// </summary>
        private void AddWedge(SpinnerWedgeData w)
        {
            if (!wedgePrefab)
            {
                return;
            }
            
            var wedge = Instantiate(wedgePrefab) as WedgeController;
            if (!wedge)
            {
                return;
            }
           
            if (Mathf.Approximately(w.StartAngle, w.EndAngle))
            {
                return;
            }

            // The wedge goes under the tweener's object when there is one, so it animates with the
            // spinner, and under parentObj otherwise.
            wedge.transform.parent = tweener != null ? tweener.transform : parentObj.transform;
            wedge.transform.Reset();
            wedge.Initialise(w.ActionType, w.Name, w.Color);
            // The first draw always uses Normal mode. Update redraws the wedge with the data's
            // wedge mode from the next frame on.
            wedge.UpdateWedge(w.StartAngle, w.EndAngle, SpinnerData.WedgeModeType.Normal);
            wedges.Add(wedge);
        }

        /// <summary>
        /// Plays the panel alpha tween forward, hides the background glow objects and fades every
        /// wedge. Reset undoes the panel fade.
        /// </summary>
        private void FadeOutSprites()
        {
            MainSpinnerPanelAlphaTween.PlayForward();

            foreach (var backgroundGlowSprites in BackgroundGlow)
            {
                backgroundGlowSprites.gameObject.SetActive(false);
            }

            foreach (var wedge in this.wedges)
            {
                wedge.FadeOutWedge(true);
            }
        }

        private IEnumerator StopAndHideCoroutine(string actionType)
        {
            // Cleared before the first yield so that Update ignores further presses during the
            // 0.65-second wait.
            isRunning = false;
            
            AR_AudioManager.Instance.StopUIAudio(spinSound, stopSpinDelayTime);

            for (int i = 0; i < wedges.Count; i++)
            {
                this.wedges[i].OnFinishedSpinning();
            }

            yield return new WaitForSeconds(0.65f);

            this.Show(false);
            // onHide is called without a null check, so Show must have been given a non-null
            // callback for a pick to complete.
            this.onHide(actionType);
        }
    }
}
