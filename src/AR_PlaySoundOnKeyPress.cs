using UnityEngine;

/// <summary>
/// Play sound on key press
/// -Starts Up Sound Effects Bundle
/// </summary>

public class AR_PlaySoundOnKeyPress : MonoBehaviour {

    public KeyCode testKey;

    public string soundKey = string.Empty;

    void Start()
    {
        // The sound is added to the pool at start and again on each press.
        AR_AudioManager.Instance.AddToSoundEffectsPool(soundKey, Requests.RequestType.SoundEffectBundleDefault);
    }

    void Update()
    {

        // True only on the frame the key goes down, so holding it does not repeat.
        if( Input.GetKeyDown( testKey ) )
        {
            AR_AudioManager.Instance.AddToSoundEffectsPool(soundKey, Requests.RequestType.SoundEffectBundleDefault);

        }
    }
	
}
