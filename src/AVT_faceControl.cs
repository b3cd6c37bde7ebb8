/*
 * Drives idle face animation. Start finds the Animator on the parent and launches three endless
 * coroutines. Each coroutine runs a one-shot step and then waits a random interval. One slides the
 * eyes sideways by lerping the "_Eye_Side" shader value, one fires an expression trigger, and one
 * pulses the "blink" bool. The emotion and blink steps use the cached animator, so Start must run
 * before them.
 */
using System;
using System.Collections;
using UnityEngine;

public class AVT_faceControl : MonoBehaviour
{
	private const float Initial = 0.15f;

	private const float BlinkDuration = 0.15f;

	private const float EyelidMax = 0.25f;

	private float eyeHorizontal;

	private bool blink;

	private Animator animator;

	private void Start()
	{
		this.animator = base.transform.parent.GetComponent<Animator>();
		base.StartCoroutine(this.RandomSideCoroutine());
		base.StartCoroutine(this.RandomEmotionCoroutine());
		base.StartCoroutine(this.RandomBlinkCoroutine());
	}

	/// <summary>
	/// Slides from the previous offset to a new random one in [-0.1, 0.1] on the first two
	/// materials. i grows by ten times the frame time, so the slide takes about 0.1 s.
	/// </summary>
	private IEnumerator EyeSideCoroutine()
	{
		float prevLoc = 0f;
		float i = 0f;
		prevLoc = this.eyeHorizontal;
		this.eyeHorizontal = UnityEngine.Random.Range(-0.1f, 0.1f);
		while (i <= 1f)
		{
			for (int j = 0; j <= 1; j++)
			{
				base.renderer.materials[j].SetFloat("_Eye_Side", Mathf.Lerp(prevLoc, this.eyeHorizontal, i));
			}
			i += Time.deltaTime * 10f;
			yield return null;
		}
	}

	private IEnumerator EmotionCoroutine()
	{
		// The integer Range excludes its upper bound, giving 1 to 4. Three of the four cases pick
		// Neutral_M, so Happy_M fires about one time in four.
		int emotion = UnityEngine.Random.Range(1, 5);
		switch (emotion)
		{
		case 1:
			this.animator.SetTrigger("Neutral_M");
			break;
		case 2:
			this.animator.SetTrigger("Neutral_M");
			break;
		case 3:
			this.animator.SetTrigger("Neutral_M");
			break;
		case 4:
			this.animator.SetTrigger("Happy_M");
			break;
		}
		yield return null;
	}

	private IEnumerator BlinkCoroutine()
	{
		this.blink = true;
		this.animator.SetBool("blink", this.blink);
		yield return null;
	}

	private IEnumerator RandomSideCoroutine()
	{
		while (true)
		{
			yield return base.StartCoroutine(this.EyeSideCoroutine());
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
		}
	}

	private IEnumerator RandomEmotionCoroutine()
	{
		while (true)
		{
			yield return base.StartCoroutine(this.EmotionCoroutine());
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 6f));
		}
	}

	private IEnumerator RandomBlinkCoroutine()
	{
		while (true)
		{
			// yield return on StartCoroutine waits for the nested step. BlinkCoroutine yields one
			// frame, so "blink" stays true for one frame before it is cleared below.
			yield return base.StartCoroutine(this.BlinkCoroutine());
			this.blink = false;
			this.animator.SetBool("blink", this.blink);
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 3f));
		}
	}
}
