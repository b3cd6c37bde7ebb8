using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers the UI sounds set up on it with the audio manager, under their ids, so that
/// PlayUIAudio(id) can play them. An id registered first keeps its clip.
/// </summary>
public class UIAudioInitialiser : MonoBehaviour
{
	[Serializable]
	public class UIAudioClip
	{
		public string clipID;
		public AudioClip clip;
		public float delayTime;
		public bool loop;
		public float volume = 1f;
	}

	public List<UIAudioClip> clips = new List<UIAudioClip>();

	void Awake()
	{
		foreach (UIAudioClip clip in clips)
		{
			if (clip != null && !string.IsNullOrEmpty(clip.clipID))
			{
				AR_AudioManager.Instance.AddUIAudioClip(clip.clipID, clip);
			}
		}
	}
}
