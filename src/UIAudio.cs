/*
 * Plays a UI sound clip in response to NGUI press, click or hover messages, chosen by triggerType.
 * It plays either through an AudioSource on this object or through a temporary object. With
 * NoTrigger, only JustPlaySound plays it.
 */
using System;
using UnityEngine;

public class UIAudio : MonoBehaviour
{
	public enum PlayLocation
	{
		OnThisTransform,
		AtTheAudioListener
	}

	public enum TriggerType
	{
		OnClick,
		OnLetGoClick,
		OnActivated,
		OnHover,
		NoTrigger
	}

	private AudioSource source;

	private bool mouseIsOver;

	public AudioClip audioClip;

	public UIAudio.TriggerType triggerType;

	public UIAudio.PlayLocation playLocation;

	[Range(0f, 1f)]
	public float volume = 0.9f;

	private void Start()
	{
		if (this.playLocation == UIAudio.PlayLocation.OnThisTransform)
		{
			// An existing AudioSource is reused as is, and only one added here gets
			// bypassListenerEffects. PlaySound relies on this source, which exists only if
			// playLocation was OnThisTransform at Start.
			this.source = base.gameObject.GetComponent<AudioSource>();
			if (!this.source)
			{
				this.source = base.gameObject.AddComponent<AudioSource>();
				this.source.bypassListenerEffects = true;
			}
		}
	}

	private void OnPress(bool isMouseDown)
	{
		// OnClick plays on press down and OnLetGoClick plays on release.
		if ((isMouseDown && this.triggerType == UIAudio.TriggerType.OnClick) || (!isMouseDown && this.triggerType == UIAudio.TriggerType.OnLetGoClick))
		{
			this.PlaySound();
		}
	}

	private void OnClick()
	{
		if (this.triggerType == UIAudio.TriggerType.OnActivated)
		{
			this.PlaySound();
		}
	}

	private void OnHover(bool isOver)
	{
		// Only a change of hover state counts, so repeated hover messages with the same value play
		// nothing.
		if (this.mouseIsOver != isOver)
		{
			if (isOver && this.triggerType == UIAudio.TriggerType.OnHover)
			{
				this.PlaySound();
			}
			this.mouseIsOver = isOver;
		}
	}

	private void PlaySound()
	{
		if (this.audioClip == null)
		{
			Debug.Log("No audioclip selected for " + base.gameObject.name + " to play " + this.triggerType + " sound.");
			return;
		}
		if (this.playLocation == UIAudio.PlayLocation.OnThisTransform)
		{
			this.source.PlayOneShot(this.audioClip, this.volume);
		}
		else
		{
			// The temporary object sits at world origin and is destroyed after the clip's length,
			// so each play gets its own source.
			GameObject gameObject = new GameObject("UI_Audio_Temp");
			Vector3 position = new Vector3(0f, 0f, 0f);
			gameObject.transform.position = position;
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.clip = this.audioClip;
			audioSource.bypassListenerEffects = true;
			audioSource.volume = this.volume;
			audioSource.Play();
			UnityEngine.Object.Destroy(gameObject, this.audioClip.length);
		}
	}

	public void JustPlaySound()
	{
		this.PlaySound();
	}
}
