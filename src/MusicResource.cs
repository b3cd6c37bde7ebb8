using UnityEngine;

/// <summary>
/// Asset in Resources holding one music clip, for tracks that are not streamed from a bundle.
/// </summary>
public class MusicResource : ScriptableObject
{
	[SerializeField]
	private AudioClip clip;

	public AudioClip Clip { get { return clip; } }
}
