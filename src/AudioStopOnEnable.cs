/*
 * Each time the object is enabled, logs and stops every playing instance of the named sound.
 */
using UnityEngine;

public class AudioStopOnEnable : MonoBehaviour
{
	public string soundName = string.Empty;

	private void OnEnable()
	{
		Debug.Log("Stopping sound " + this.soundName + " from playing.");
		AR_AudioManager.Instance.StopAllOfSound(this.soundName);
	}
}
