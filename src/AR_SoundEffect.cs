using Bundles;

/// <summary>
/// One entry of the audio manager's sound effect pool: the sound key and how far its bundle got.
/// </summary>
public class AR_SoundEffect
{
	public enum SoundLoadState
	{
		NotLoaded,
		Loaded,
		Failed
	}

	public string Key { get; private set; }

	public SoundLoadState loadState;

	public AR_SoundEffect(string key)
	{
		Key = key;
		loadState = SoundLoadState.NotLoaded;
	}

	/// <summary>
	/// Unloads the sound's bundle; the entry stays and can be loaded again.
	/// </summary>
	public void Purge()
	{
		if (loadState == SoundLoadState.Loaded)
		{
			BundleManager.Instance.UnloadBundle(AR_AudioManager.CreateSFXBundleKey(Key));
		}
		loadState = SoundLoadState.NotLoaded;
	}
}
