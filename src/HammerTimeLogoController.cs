/*
 * Animates a letter-by-letter logo and reacts to hammer hits with particle effects. Activating it
 * sets every listed particle system back to its low emission rate and fades in the letters. It
 * then plays the ten letter position tweens one after another in a loop until it is deactivated.
 * HammerHit plays the radial burst and raises emission on the listed systems for 0.3 s. Both loops
 * are coroutines started and stopped by their string names, and only the string form of
 * StopCoroutine can stop a coroutine started that way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HammerTimeLogoController : MonoBehaviour {
	public TweenPosition H_Tween;
	public TweenPosition A_Tween;
	public TweenPosition M_Tween;
	public TweenPosition M1_Tween;
	public TweenPosition E_Tween;
	public TweenPosition R_Tween;
	public TweenPosition T_Tween;
	public TweenPosition I_Tween;
	public TweenPosition M2_Tween;
	public TweenPosition E1_Tween;
	public ParticleSystem HammerTimeRadial;
	public List<TweenAlpha> LetterTweens = new List<TweenAlpha>();
	public List<HammerTimeParticleSystem> HammerTimeParticles = new List<HammerTimeParticleSystem>();

	private bool HammerTimeLogoTweenRunning;

	private void Start() {
		if(HammerTimeRadial != null) {
			// Moves the radial burst onto the Foreground sorting layer; a missing radial is
			// skipped here, but HammerHit still uses it.
			HammerTimeRadial.renderer.sortingLayerName = "Foreground";
		}
	}

	/// <summary>
	/// Each alpha tween is forced to run from 0 to 1 over 0.3 s. ResetToBeginning before
	/// PlayForward makes a letter that is already visible start again from transparent.
	/// </summary>
	private void FadeInLetters() {
		foreach(TweenAlpha t in LetterTweens) {
			t.from = 0f;
			t.to = 1f;
			t.duration = .3f;
			t.ResetToBeginning();
			t.PlayForward();
		}
	}

	/// <summary>
	/// The letter loop is stopped by name, because it is also started by name, and the running flag is cleared.
	/// The letters are then put back at their start positions.
	/// </summary>
	public void ActivateHammerTimeLogoTween(bool activate) {
		if(activate) {
			// Each call with true starts another instance. The named stop below ends every
			// instance started under that name.
			StartCoroutine("HammerTimeLogoTween");
		} else {
			StopCoroutine("HammerTimeLogoTween");
			HammerTimeLogoTweenRunning = false;
			ResetLetters();
		}
	}

	/// <summary>
	/// Returns every position tween to its start so that the next PlayForward replays the movement
	/// from the beginning.
	/// </summary>
	private void ResetLetters() {
		H_Tween.ResetToBeginning();
		A_Tween.ResetToBeginning();
		M_Tween.ResetToBeginning();
		M1_Tween.ResetToBeginning();
		E_Tween.ResetToBeginning();
		R_Tween.ResetToBeginning();
		T_Tween.ResetToBeginning();
		I_Tween.ResetToBeginning();
		M2_Tween.ResetToBeginning();
		E1_Tween.ResetToBeginning();
	}

	/// <summary>
	/// After the 0.5 s fade, each cycle starts a letter every 0.1 s (nine gaps, 0.9 s) and then
	/// waits 1.3 s, so one pass takes about 2.2 s before the letters reset. Nothing inside the loop
	/// clears the flag, so only the deactivate path in ActivateHammerTimeLogoTween ends it.
	/// </summary>
	private IEnumerator HammerTimeLogoTween() {
		foreach(HammerTimeParticleSystem p in HammerTimeParticles) {
			p.ReturnEmissionRate();
		}

		HammerTimeLogoTweenRunning = true;
		FadeInLetters();
		yield return new WaitForSeconds(.5f);
		while(HammerTimeLogoTweenRunning) {
			H_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			A_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			M_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			M1_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			E_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			R_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			T_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			I_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			M2_Tween.PlayForward();
			yield return new WaitForSeconds(.1f);
			E1_Tween.PlayForward();
			yield return new WaitForSeconds(1.3f);

			ResetLetters();
		}
	}

	public void Init() {

	}

	public void HammerHit() {
		// The burst is cleared and replayed only when idle, so hits during a burst don't restart
		// it.
		if(!HammerTimeRadial.isPlaying) {
			HammerTimeRadial.Clear();
			HammerTimeRadial.Play();
		}

		// Stopping the pending ShakeFrequency first keeps an older one from dropping the rate
		// early, so each hit restarts the full 0.3 s window.
		StopCoroutine("ShakeFrequency");

		foreach(HammerTimeParticleSystem p in HammerTimeParticles) {
			p.ReturnEmissionRate();
		}

		StartCoroutine("ShakeFrequency");
	}

	/// <summary>
	/// Raises emission to the high rate, waits 0.3 s, then restores the low rate.
	/// </summary>
	private IEnumerator ShakeFrequency() {
		foreach(HammerTimeParticleSystem p in HammerTimeParticles) {
			p.IncreaseEmissionRate();
		}

		yield return new WaitForSeconds(.3f);

		foreach(HammerTimeParticleSystem p in HammerTimeParticles) {
			p.ReturnEmissionRate();
		}
	}
}
