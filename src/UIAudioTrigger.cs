using UnityEngine;

/// <summary>
/// Plays a registered UI sound (see UIAudioInitialiser) when its owner triggers it.
/// </summary>
public class UIAudioTrigger : MonoBehaviour
{
	public string clipID;
	public float delayTime;

	public void OnCustomTrigger()
	{
		if (!string.IsNullOrEmpty(clipID))
		{
			AR_AudioManager.Instance.PlayUIAudio(clipID, string.Empty, false, delayTime);
		}
	}
}
