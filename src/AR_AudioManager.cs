using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bundles;
using Requests;
using UnityEngine;

/*
AR_AudioManager guidelines

Run through here to get a quick run down on what things can be done with the sound manager

*	Look through 'yield' methods to see how they may be implemented into a scirpt
*	Ensure any methods you add through here have relevant descriptions and guidelines
*	Keep variables up top so they can be easily seen
*	Keep code organised
*	Get scripting!
*/

public class AR_AudioManager : MonoBehaviour
{
	//	We want to enable audio to be played throughout different scripts such as buttons
	//	Problem here is anything that needs to be persistent, gets deleted as we go from scene to scene.
	//	A way around this is to create the sound script files within the scene, and only index the actual soundClips via this
	//	AudioManager
	//	scripts please set up a small script that will create the AudioManagers + the sound scripts in scenes that require them
	/*
	Using CombinedAudio
	Create a new GameObject as your sound handler in the scene
	add a script using this method to the game object

	Using master audio you can create enpoints for a sound to be played
	eg. an entryway sound effect when a user enters the game.
	You can use lists within scripts in the scene to call back these clips and the parent variations of them.
	*/

	//	Public variables
	//	Public accessor must be used as this is a singleton
	protected static AR_AudioManager instance = null;

	public static AR_AudioManager Instance 
	{
		get
		{
			// Unity's bool conversion is false for a destroyed object, so a destroyed manager is
			// rebuilt here.
			if (instance)
			{
				return instance;
			}
			GameObject audioManager = new GameObject ("_AudioManager");
			instance = audioManager.AddComponent<AR_AudioManager>();
			// The manager survives scene loads. Initialise builds the UI pool and the fog source
			// before the first caller gets the instance.
			DontDestroyOnLoad(audioManager);

			instance.Initialise();
			return instance;
		}
	}


	/// <summary>
	/// Reports whether the manager exists without creating it, as Instance would.
	/// </summary>
	public static bool IsCreated
	{
		get
		{
			return instance != null;
		}
	}

	private const int uiAudioSourcePoolSize = 20;

	private void Initialise()
    {
		InitialiseUIAudio();
		InitialiseFogAudio();

	}

	///  SOUND EFFECTS &  MUSIC  ///

	public static BundleKey CreateSFXBundleKey(string soundKey)
	{
		// Callers receive null for a null or empty key.
		if(string.IsNullOrEmpty(soundKey))
		{
			return null;
		}
       
		return new BundleKey(BundleType.Audio, soundKey);
	}

	public static BundleKey CreateMusicBundleKey(string musicKey)
	{
		if(string.IsNullOrEmpty(musicKey))
		{
			return null;
		}
		return new BundleKey(BundleType.Music, musicKey);
	}

	//	Variables and debug
	//	Enable some debug messaging if desired!
	public enum DebugType
	{
		Fail,
		Success,
		Deep
	}
	public const bool DisableReverbAndFilter = true;

	private bool debug_fails;
	private bool debug_success;
	private bool debug_deep;

	//	All Sound Effect List Items will be created here
	private Dictionary<string, AR_SoundEffect> soundEffectsPool = new Dictionary<string, AR_SoundEffect>();
    private List<string> loadingSoundEffects = new List<string>();
	string defaultFootSetpSound = "SND_General_Player_Footstep_Gravel";

	//	Music

	//	All Music Types will be created here
	private AudioSource roomMusicAudioSource;
	public string roomMusicCurrentID;
	private List<AudioSource> fadingOutRoomMusicSources = new List<AudioSource>();
	private List<AudioSource> fadingInRoomMusicSources = new List<AudioSource>();
	private bool highPassFilterEnabled = false;
	private bool lowPassFilterEnabled = false;

	//	Invoking
	public delegate void OnRoomMusicResumed();
	public OnRoomMusicResumed onRoomMusicResume;
	public delegate void OnRoomMusicEnded(string musicId);
	public OnRoomMusicEnded onRoomMusicEnd;

    public enum MusicFilterType
	{
		HighPass,
		LowPass
	}
	//	----------------------------------

	//	Public functions

	//	checking and adding new audio sources to dictionry
	public bool ExistsInSoundEffectsPool(string soundKey)
	{
		if(soundEffectsPool.ContainsKey(soundKey)) 
		{
			return true;
		}
		return false;
	}

	public bool IsInProcessOfBeingLoaded(string soundKey)
	{
		if(loadingSoundEffects.Contains(soundKey))
		{
			return true;
		}
		return false;
	}

	public void AddToSoundEffectsPool(string soundKey, RequestType type = RequestType.SoundEffectBundleDefault)
	{
		StartCoroutine(E_AddToSoundEffectsPool(soundKey, type));
	}
    public void AddListToSoundEffectsPool(List<string> soundKeyList, RequestType type = RequestType.SoundEffectBundleDefault)
    {
        foreach (var soundKey in soundKeyList)
        {
            StartCoroutine(E_AddToSoundEffectsPool(soundKey, type));
        }
    }
    IEnumerator E_AddToSoundEffectsPool(string soundKey, RequestType type)
	{
		if(soundEffectsPool.ContainsKey(soundKey))
		{
			DebugAudio("Sound Effects pool already contains a sound effect item with the key: " + soundKey);
			DebugAudio("Will not try load an additional one.");
			//  Return this
			yield break;
		}

		if(loadingSoundEffects.Contains(soundKey))
		{
			DebugAudio("Sound Effect already attempting to load: " + soundKey);
			DebugAudio("Will not try load an additional one.");
			//  Return this
			yield break;
		}
        

		// Marks the key as in flight so overlapping requests for it return early. The key is
		// removed at the end on both success and failure, so a failed key can be requested again.
		loadingSoundEffects.Add(soundKey);

		//	Add it to the pool, because it doesnt exist
		AR_SoundEffect newSoundEffect = new AR_SoundEffect(soundKey);
		//	Wait for the sound effect to load
		yield return StartCoroutine(LoadAudioBundle(soundKey, type));

		if(BundleManager.Instance.IsAssetDownloaded(CreateSFXBundleKey(soundKey)))
		{
			DebugAudio("Audio bundle loaded successfully: " + soundKey, DebugType.Success);
			newSoundEffect.loadState = AR_SoundEffect.SoundLoadState.Loaded;
			// Only successful loads enter the pool. A failure leaves no entry, so
			// ExistsInSoundEffectsPool stays false.
			soundEffectsPool.Add(soundKey, newSoundEffect);
		}
		else
		{
			DebugAudio("Audio bundle has failed to load: " + soundKey, DebugType.Fail);
		}
		
        loadingSoundEffects.Remove(soundKey);
    }

	//this function will remove all entries from the pool. 
	public void ClearPool()
	{
		soundEffectsPool.Clear();
	}

	/// <summary>
	/// Purges each entry but keeps it in the pool. ClearPool, by contrast, drops entries without
	/// purging them.
	/// </summary>
	public void PurgePool()
	{
		foreach(string key in soundEffectsPool.Keys)
		{
			soundEffectsPool[key].Purge();
		}
	}

	IEnumerator LoadAudioBundle(string soundKey, RequestType type)
	{
		//This is where we need to load the audiogroup bundles using a request optimally to ensure they are loaded before the game starts.
		//	Check if exists in AudioGroupsList yet
		//	Send the bundle manager a request to load the audio bundle via the name provided
		//	Pull the resulting AudioGroup prefab into the DynamicAudioGroups game object once that prefab comes back (stylish!) if it returns successfully

		GameObject parent = GameObject.Find("DynamicAudioGroups");
        // GameObject.Find only returns active objects; otherwise a new parent is created.
        if (parent == null)
        {
            parent = new GameObject("DynamicAudioGroups");
        }


        BundleKey soundBundleKey = CreateSFXBundleKey(soundKey);
		if(BundleManager.Instance.IsAssetDownloaded(soundBundleKey))
		{
			DebugAudio("Asset has already downloaded: " + soundKey);
        }
        else
        {
            DebugAudio("Asset has not downloaded: " + soundKey);

            // Put a request out to download this audio group
            if (!BundleManager.Instance.StartDownload(soundBundleKey, type))
            {
                DebugAudio("Was unable to start the download: " + soundKey, DebugType.Fail);
                if (ExistsInSoundEffectsPool(soundKey))
                {
                    soundEffectsPool[soundKey].loadState = AR_SoundEffect.SoundLoadState.Failed;
                }
                yield break;
            }

			DebugAudio("Is " + soundKey + " downloaded: " + BundleManager.Instance.IsAssetDownloaded(soundBundleKey));

			DebugAudio("Download started successfully: " + soundKey, DebugType.Success);

			// And check the result ...
			while(!BundleManager.Instance.IsAssetDownloaded(soundBundleKey))
			{
				// Returns true if the download has succeeded and the prefab is available from the bundle
				DebugAudio(soundKey + " has not downloaded yet.");
				yield return 0;
			}
		}

        // Cool - we need to add this bundle into the DynamicAudioGroups parent
        // Pull it into the scene as the last child of the DynamicAudioGroups object

        DebugAudio("Pulling audio group into scene: " + soundKey);

        //this is what will pull it into the scene
        GameObject freshBundle = BundleManager.Instance.GetSingleAsset<GameObject>(soundBundleKey);

        if (!freshBundle || !parent)
        {
            DebugAudio("Could not load sound effect: " + soundKey);
            yield break;
        }

        // The loaded audio group is parented under DynamicAudioGroups.
        freshBundle.transform.parent = parent.transform;
    }

    public void PlaySound(string sType, Transform sourceTrans, float volumePercentage = 1, float playTimeout = 0) //	Playing the sound
	{
		StartCoroutine(TryPlaySound(sType, sourceTrans, volumePercentage, playTimeout));
	}

	public void StopSoundOnTransform(string sType, Transform sourceTrans, float delay = 0)
	{
		if (delay > 0)
		{
			StartCoroutine(StopSoundOnTransformCoroutine(sType, sourceTrans, delay));
			return;
		}

		// The immediate path does nothing when no MasterAudio instance exists.
		if (MasterAudio.SafeInstance)
		{
			MasterAudio.StopSoundGroupOfTransform(sourceTrans, sType);
		}
	}

	IEnumerator StopSoundOnTransformCoroutine(string sType, Transform sourceTrans, float delay)
	{
		yield return new WaitForSeconds(delay);
		MasterAudio.StopSoundGroupOfTransform(sourceTrans, sType);
	}

	public void StopAllOfSound(string sType)
	{
		MasterAudio.StopAllOfSound(sType);
	}

	public void RequestAndPlaySound(string sType, Transform souceTrans, float volumePercentage = 1, float delay = 0)
	{
		StartCoroutine(RequestAndPlaySoundCoroutine(sType, souceTrans, volumePercentage, delay));
	}

	IEnumerator RequestAndPlaySoundCoroutine(string sType, Transform sourceTrans, float volumePercentage = 1, float delay = 0)
	{
		if(!IsInProcessOfBeingLoaded(sType) && !ExistsInSoundEffectsPool(sType))
		{
			// StartCoroutine runs the load coroutine synchronously up to its first yield, so the
			// key is already in loadingSoundEffects when PlaySound checks it below, and the play
			// waits for the load instead of being dropped.
			AddToSoundEffectsPool (sType);
		}

		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		PlaySound(sType, sourceTrans, volumePercentage);
	}

	IEnumerator TryPlaySound(string sType, Transform sourceTrans, float volumePercentage, float playTimeout)
	{
		DebugAudio("Trying to play sound: " + sType);

		//	If the sound is currently loading, proceed with the code further below
		if(!IsInProcessOfBeingLoaded(sType) && !ExistsInSoundEffectsPool(sType))
		{
			//	If the sound is not loading and it is not in the pool, then break
			DebugAudio("The sound effect is not being loaded and does not exist already: " + sType, DebugType.Fail);
			yield break;
		}


		//	Check if the sound group exists
		//	Begin playing
		if(MasterAudio.SoundGroupExists(sType))
		{
			DebugAudio("Sound Group found: " + sType + " Commencing play!", DebugType.Deep);

			//	now that the sound group is found, play it
            yield return MasterAudio.Instance.StartCoroutine(MasterAudio.PlaySoundAtTransformAtTimeAndWaitUntilFinished
				(sType, 0, sourceTrans, volumePercentage, null, 0, null));
				
		}
		else
		{
			//	Being to wait until the sound has been loaded
            float timeStarted = Time.realtimeSinceStartup;

			DebugAudio("Trying to play after time: " + sType, DebugType.Deep);
			DebugAudio("timeStarted = " + timeStarted, DebugType.Deep);

			//	If not, then wait until it has loaded
			DebugAudio("Waiting for sound effect to load.");

			// This waits with no upper bound. playTimeout does not end the wait; it only discards
			// the play once the group has appeared too late.
			while (!MasterAudio.SoundGroupExists(sType))
			{
                yield return 0;

            }

			DebugAudio("Successfully found the audio group", DebugType.Success);

			float timeTakenToLoad = (Time.realtimeSinceStartup - timeStarted);
			//	How long does the bundle take to load? imagine it could take a while for large groups over the network
			
			if (playTimeout > 0 && timeTakenToLoad >= playTimeout)
			{
				DebugAudio("Timed out while waiting for the audio clip: " + sType + ", it took: " + timeTakenToLoad);
				yield break;
			}

			DebugAudio("Playing the audio clip: " + sType + " starting at: " + timeTakenToLoad, DebugType.Success);
			// Woop woop, time to play the goods
            yield return StartCoroutine(MasterAudio.PlaySoundAtTransformAtTimeAndWaitUntilFinished
				(sType, timeTakenToLoad, sourceTrans, volumePercentage, null, 0, null));
               
		}
	}

	


	//	change volume and muting and such
	//	for already assigned and loaded sound effect types
	public void ChangeVolumeOfSound(string sType, float volume, float time = 0)
		{
			if(!ExistsInSoundEffectsPool(sType))
			{
				DebugAudio("Couldn't change volume setting for soundgroup " + sType + " as it does not exist in the scene.");
				return;
			}
		// A time of 0 sets the variations' volume at once; any other time fades the group over
		// that many seconds.
		if (time == 0)
		{
			MasterAudio.ChangeVariationVolume
				(sType, true, string.Empty, volume);
		}
		else
		{
			MasterAudio.FadeSoundGroupToVolume(sType, volume, time);
		}
			
		}

    public void ChangePitchOfSound(string sType, float pitch)
    {
        if (!ExistsInSoundEffectsPool(sType))
        {
            DebugAudio("Couldn't change pitch setting for soundgroup " + sType + " as it does not exist in the scene.");
            return;
        }

        MasterAudio.ChangeVariationPitch
            (sType, true, string.Empty, pitch);
    }

	//	Mute sound on/off
	public void MuteSound(string sType, bool mute = true)
		{
			if(!ExistsInSoundEffectsPool(sType))
			{
				DebugAudio("Couldn't change mute setting for soundgroup " + sType + " as it does not exist in the scene.");
				return;
			}
			if(mute)
			{
				MasterAudio.MuteGroup(sType);
			}
			else
			{
				MasterAudio.UnmuteGroup(sType);
			}


		}

    public void SetDefaultFootstepSound(string soundKey)
    {
        this.defaultFootSetpSound = soundKey;
    }

    // Override with null to use default
    public void PlayFootStepSound(Transform srcTransform, string soundKey = "")
    {
        string stepSound = string.IsNullOrEmpty(soundKey) ? defaultFootSetpSound : soundKey;

        // Plays only a group that already exists; it never starts a download.
        if (MasterAudio.SoundGroupExists(stepSound))
            PlaySound(stepSound, srcTransform);
    }

	//	Music stuff
	public void SuspendMusic(AudioSource aSource)
	{
		if(aSource.clip != null)
        {
			Debug.Log("[AUD] Suspending music source " + aSource.name + " with clip " + aSource.clip.name);
			aSource.Pause();
        }
        else
        {
			Debug.LogWarning("[AUD] Cannot suspend music source " + aSource.name + ", clip does not exist");
		}
	}

	public void ResumeMusic(AudioSource aSource)
	{
		if(aSource != null && aSource.clip != null)
		{

			Debug.Log("[AUD] Resuming music source " + aSource.name + " with clip " + aSource.clip.name);
			aSource.Play();
		}
		else
		{
			Debug.LogWarning("[AUD] Cannot resume music source " + aSource.name + ", clip does not exist");
		}
	}

	/*
	this will fade volume out of a source. Remember to use a simple mathematical equation for the iteration per loop.
	*/
	public IEnumerator FadeMusicOut(AudioSource aSource, float time, float to = 0, bool destroy = true)
	{
		if(aSource.clip != null)
		{
			Debug.Log("[AUD] Fading out music source " + aSource.name + " with clip " + aSource.clip.name);

			// While listed here, ChangeMusicTrackCoroutine will not start a second fade on this
			// source and CheckAndDestroyExtraAudioSources leaves it alone.
			fadingOutRoomMusicSources.Add(aSource);

			// if no time to fade, skip this step
			if (time > 0)
			{
				float startVolume = aSource.volume;
				while (aSource.volume > to)
				{
					// The step is proportional to the starting volume, so the fade lasts about
					// 'time' seconds. For example, starting at 0.8 with time 2, volume drops 0.4
					// per second.
					aSource.volume -= (startVolume / time) * Time.deltaTime;
					yield return 0;
				}
			}

			fadingOutRoomMusicSources.Remove(aSource);

			// Pause rather than Stop keeps the playback position, so a source kept with destroy =
			// false resumes where it left off.
			aSource.Pause();

			if (destroy)
			{
				Destroy(aSource.gameObject);
			}
			
		}
        else
        {
			Debug.LogWarning("[AUD] Cannot fade out music source " + aSource.name + ", clip does not exist");
		}
	}

	//	This will fade the volume in, with a target destination at it
	public IEnumerator FadeMusicIn(AudioSource aSource, float time, float to)
	{
		if(aSource != null && aSource.clip != null)
		{
			Debug.Log("[AUD] Fading in music source " + aSource.name + " with clip " + aSource.clip.name);

			fadingInRoomMusicSources.Add(aSource);

			// Filters live on each source's GameObject, so a new source needs the manager-wide
			// filter flags applied again here.
			if (highPassFilterEnabled)
			{
				ActivateHighPassFilter(aSource);
			}

			if (lowPassFilterEnabled)
			{
				ActivateLowPassFilter(aSource);
			}

			aSource.Play();

			if (time > 0)
			{
				aSource.volume = 0f;
				while (aSource.volume < to)
				{
					// For example, with to 0.6 and time 3, volume rises 0.2 per second. The
					// assignment after the loop removes any overshoot, and a time of 0 or less
					// jumps straight to 'to'.
					aSource.volume += (to / time) * Time.deltaTime;
					yield return 0;
				}
			}

			aSource.volume = to;

			fadingInRoomMusicSources.Remove(aSource);
		}
        else
        {
			Debug.LogWarning("[AUD] Cannot fade in music source " + aSource.name + ", clip does not exist");
		}
	}

	private static IEnumerator LoadFromResourcesCoroutine(MusicPlaylist.MusicTrack track, AudioSource source)
	{
		var request = Resources.LoadAsync<MusicResource>(track.resourcesPath);

		while (!request.isDone)
		{
			yield return null;
		}

		var res = request.asset as MusicResource;
		if (res == null)
		{
			Debug.LogError("[AUD] Failed to load music track " + track.id + " from resources");
			yield break;
		}

		if (source != null)
		{
			source.clip = res.Clip;
		}
	}

	public void CacheMusicBundle(string musicID, bool waitForTransition, RequestType type = RequestType.MusicPreload, 
		System.Action<float> onProgressChange = null, System.Action onComplete = null)
	{
		Debug.Log("[AUD] Caching music bundle " + musicID + " waitForTransition=" + waitForTransition);
		StartCoroutine(CacheMusicBundleCoroutine(musicID, waitForTransition, type, onProgressChange, onComplete));
	}

	private static IEnumerator CacheMusicBundleCoroutine(string musicID, bool waitForTransition, RequestType type, 
		System.Action<float> onProgressChange = null, System.Action onComplete = null)
	{
		while (!BundleManager.Instance.IsInitialized)
		{
			yield return null;
		}

		var bundleKey = CreateMusicBundleKey(musicID);
		// Polls every frame and reports progress on each pass.
		while(!BundleManager.Instance.IsAssetDownloadedAndStartIfNeeded(bundleKey, type))
		{
			if (onProgressChange != null)
			{
				onProgressChange(BundleManager.Instance.GetDownloadProgress(bundleKey));
			}
			yield return null;
		}

		if(onProgressChange != null)
        {
			// Reported as complete even on failure. onComplete also runs either way, so callers
			// must check the result themselves.
			onProgressChange(1f);
        }

		var isOk = BundleManager.Instance.IsAssetDownloaded(bundleKey);
		
		if(!isOk)
        {
			Debug.LogError("[AUD] Failed or gave up caching music bundle: " + musicID);
        }

		if (onComplete != null)
		{
			onComplete();
		}
	}

	private void LoadMusicBundle(string musicID, bool waitForTransition, RequestType type, 
		System.Action<float> onProgressChange = null, System.Action<AudioClip> onComplete = null)
	{
		StartCoroutine(CacheMusicBundleCoroutine(musicID, waitForTransition, type, onProgressChange, () =>
		{
			var bundleKey = CreateMusicBundleKey(musicID);

			var clip = BundleManager.Instance.GetSingleAsset<AudioClip>(bundleKey);

			// The clip is passed to onComplete even when null, so callers must handle a null clip.
			if (clip == null)
			{
				Debug.LogError("[AUD] Failed to load music bundle: " + musicID + ", caching probably failed");
			}

			if (onComplete != null)
			{
				onComplete(clip);
			}
			return;
		}));
	}

	private AudioSource CreateNewAudioSource(GameObject target)
	{
		var source = target.AddComponent<AudioSource>();
		source.playOnAwake = false;
		// The fog filters sit on the listener. Sources made here skip listener effects, so music,
		// UI and fog audio are not affected by them.
		source.bypassListenerEffects = true;
		return source;
	}

	public void ChangeMusicTrack(MusicPlaylist.MusicTrack track, bool pauseCurrent = false, bool waitForTransitionToComplete = true)
	{
		Debug.Log("[AUD] Changing music track to " + track.id);

		if(roomMusicCurrentID == track.id && roomMusicAudioSource != null && roomMusicAudioSource.isPlaying)
        {
			// Not crossfading if it's the same clip
			Debug.Log("[AUD] Continuing track " + track.id + " instead of crossfading, it is already playing");
			if(!track.loop && roomMusicAudioSource.loop)
            {
				// The end callback is only scheduled when an already playing track switches from
				// looping to non-looping.
				StartCoroutine(WaitForRoomMusicEnd(roomMusicCurrentID, roomMusicAudioSource.clip.length));
			}
			roomMusicAudioSource.loop = track.loop;
			return;
        }

		if(!pauseCurrent || roomMusicAudioSource == null)
        {
			StartCoroutine(ChangeMusicTrackCoroutine(track, waitForTransitionToComplete));
		}
        else
        {
			StartCoroutine(PauseAndChangeMusicTrack(track, waitForTransitionToComplete));
        }
	}

	private IEnumerator ChangeMusicTrackCoroutine(MusicPlaylist.MusicTrack track, bool waitForTransitionToComplete = true)
	{
		// The id is set before any yield so that a later call supersedes this one. Each
		// roomMusicCurrentID check after a yield abandons this track if another call has started
		// since.
		roomMusicCurrentID = track.id;
		var isStreaming = track.streamType != MusicPlaylist.MusicStreamType.None;

		// if there's any clips playing which haven't finished fading, stop them
		CheckAndDestroyExtraAudioSources();

		var previousAudioSource = roomMusicAudioSource;

		var musicAudioSourceContainer = new GameObject("MusicAudioSource_" + track.id);
		gameObject.AddChild(musicAudioSourceContainer);

		var newSource = CreateNewAudioSource(musicAudioSourceContainer);
		newSource.loop = track.loop;

		if(isStreaming)
		{
			var waiting = true;
			var isOk = true;
			LoadMusicBundle(track.id, waitForTransitionToComplete, RequestType.RoomMusicStream, null, clip =>
			{
				waiting = false;
				// The container is not registered anywhere while it loads, so a later track change
				// runs CheckAndDestroyExtraAudioSources and destroys it. This callback can
				// therefore see a destroyed source.
				if(!newSource)
                {
					Debug.LogError("[AUD] Source was destroyed when changing music track " + track.id);
					isOk = false;
				}
                else
                {
					newSource.clip = clip;
				}
			});
			// Wait for bundle to nload
			while (waiting)
			{
				yield return null;
			}

			if(!isOk)
            {
				yield break;
            }
		}
        else
        {
			// Load from resources
			yield return StartCoroutine(LoadFromResourcesCoroutine(track, newSource));
		}

		// Wait until after level transition is completed
		if (waitForTransitionToComplete)
		{

			while (Transition.TransitionManager.IsTransitioning)
			{
				yield return 0;
			}
		}

		if (roomMusicCurrentID == track.id)
		{
			if (previousAudioSource != null)
			{
				// Don't destroy/fade out if it's already fading out (avoid glitch where room leader unexplore & explore race)
				var alreadyFadingOut = false;

				for (var i = 0; i < fadingOutRoomMusicSources.Count; ++i)
				{
					if (fadingOutRoomMusicSources[i] == previousAudioSource)
					{
						alreadyFadingOut = true;
						break;
					}
				}

				if (!alreadyFadingOut)
				{
					if (previousAudioSource.isPlaying)
					{
						// Fade it out and destroy at the end (if enabled)
						if (track.fadeType == MusicPlaylist.MusicTransitionFadeType.Sync)
						{
							StartCoroutine(FadeMusicOut(previousAudioSource, track.fadeOutPreviousTime));

						}
						else
						{
							yield return StartCoroutine(FadeMusicOut(previousAudioSource, track.fadeOutPreviousTime));
						}
					}
					else
					{
						// Previous clip concurrently must have ended, so just destroy now
						Destroy(previousAudioSource.gameObject);
					}
				}
			}
		}
		else
		{
			// A new track was queued during cache or whilst waiting for old track to fade out, destroy this one
			if (newSource)
			{
				Destroy(newSource.gameObject);
			}
			yield break;
		}

		if (roomMusicCurrentID == track.id)
		{
			for (var i = 0; i < fadingInRoomMusicSources.Count; ++i)
			{
				// A source with the same clip name is already fading in, so this one is discarded
				// rather than playing twice.
				if (fadingInRoomMusicSources[i] != null && fadingInRoomMusicSources[i].clip.name == newSource.clip.name)
				{
					Destroy(newSource.gameObject);
					yield break;
				}
			}

			if(!track.loop)
            {
				// The timer carries the track id, so WaitForRoomMusicEnd fires onRoomMusicEnd only
				// if this track is still current when it ends.
				StartCoroutine(WaitForRoomMusicEnd(roomMusicCurrentID, newSource.clip.length));
			}		

			yield return StartCoroutine(FadeMusicIn(newSource, track.fadeInTime, track.volume));

			if (roomMusicCurrentID == track.id)
			{
				roomMusicAudioSource = newSource;
			}
			else
			{
				// A succeeding track has overridden this, it will have already finished fading out, so destroy
				Destroy(newSource.gameObject);
			}
			
		}
		else if (newSource)
		{
			// A succeeding track has overridden this one while it was waiting to cache, so destroy it now
			Destroy(newSource.gameObject);
		}
	}

	/// <summary>
	/// Plays a track over the current one without replacing roomMusicAudioSource. The current
	/// source fades out but is kept, not destroyed.
	/// </summary>
	private IEnumerator PauseAndChangeMusicTrack(MusicPlaylist.MusicTrack track, bool waitForTransitionToComplete = true)
    {
		var isStreaming = track.streamType != MusicPlaylist.MusicStreamType.None;

		var musicAudioSourceContainer = new GameObject("TempMusicAudioSource_" + track.id);
		gameObject.AddChild(musicAudioSourceContainer);

		var tempAudioSource = CreateNewAudioSource(musicAudioSourceContainer);
		tempAudioSource.loop = track.loop;

		if (isStreaming)
        {
			// Create a game object for the source then load the clip into it
			var waiting = true;
			LoadMusicBundle(track.id, waitForTransitionToComplete, RequestType.RoomMusicStream, null, clip =>
			{
				waiting = false;
				tempAudioSource.clip = clip;
			});
			// Wait for bundle to nload
			while (waiting)
			{
				yield return null;
			}
		}
		else
		{
			// Load from resources
			yield return StartCoroutine(LoadFromResourcesCoroutine(track, tempAudioSource));
		}

		// Stores the volume to restore when the previous track resumes.
		var previousVolume = 0f;

		// Pause the current track and play the new one
		if (roomMusicAudioSource != null)
		{
			previousVolume = roomMusicAudioSource.volume;
			if (track.fadeType == MusicPlaylist.MusicTransitionFadeType.Sync)
			{
				StartCoroutine(FadeMusicOut(roomMusicAudioSource, track.fadeOutPreviousTime, 0, false));

			}
			else
			{
				yield return StartCoroutine(FadeMusicOut(roomMusicAudioSource, track.fadeOutPreviousTime, 0, false));
			}
		}
		StartCoroutine(FadeMusicIn(tempAudioSource, track.fadeInTime, track.volume));

		// Wait until the clip end to continue the previous room music track
		if (!track.loop)
        {
			yield return new WaitForSeconds(tempAudioSource.clip.length);
			Destroy(tempAudioSource.gameObject);

			if(roomMusicAudioSource != null)
            {
				StartCoroutine(FadeMusicIn(roomMusicAudioSource, track.fadeInTime, previousVolume));

				if(onRoomMusicResume != null)
                {
					onRoomMusicResume();
				}
            }
		}	
	}

	private IEnumerator WaitForRoomMusicEnd(string musicId, float time)
    {
		yield return new WaitForSeconds(time);

		if(roomMusicAudioSource != null && roomMusicCurrentID == musicId && onRoomMusicEnd != null)
        {
			onRoomMusicEnd(musicId);
        }
    }

	public void MusicConditionTriggerTimer(MusicCondition condition, float timeToWait)
    {
		StartCoroutine(MusicConditionTriggerTimerCoroutine(condition, timeToWait));
	}

	private IEnumerator MusicConditionTriggerTimerCoroutine(MusicCondition condition, float timeToWait)
    {
		yield return new WaitForSeconds(timeToWait);
		condition.TriggerConditionMet();
	}

	/// <summary>
	/// Destroys every child AudioSource not tracked as current music, fog, UI pool or fading. This
	/// removes sources left over from superseded track changes.
	/// </summary>
	private void CheckAndDestroyExtraAudioSources()
    {
		var sources = GetComponentsInChildren<AudioSource>();

		for(var i = 0; i < sources.Length; ++i)
        {
			if(sources[i] == roomMusicAudioSource)
            {
				continue;
            }

			if(sources[i] == fogEffectAudioSource)
            {
				continue;
            }

			if (uiAudioSourcePool.Contains(sources[i]))
			{
				continue;
			}

			if (fadingOutRoomMusicSources.Contains(sources[i]))
			{
				continue;
			}

			if (fadingInRoomMusicSources.Contains(sources[i]))
			{
				continue;
			}

			Debug.Log("[AUDIO.MUS] Destroying extra audiosource " + sources[i].gameObject.name);

			Destroy(sources[i].gameObject);
        }
    }

	/// <summary>
	/// roomMusicAudioSource must exist, because the filter helpers dereference the source they are
	/// given.
	/// </summary>
	public void ActivateFilterOnRoomMusicAudioSource(bool enable = true, MusicFilterType filterType = MusicFilterType.HighPass)
    {
		switch(filterType)
        {
			case MusicFilterType.HighPass:
				ActivateHighPassFilter(roomMusicAudioSource, enable);
				break;
			case MusicFilterType.LowPass:
				ActivateLowPassFilter(roomMusicAudioSource, enable);
				break;
			default:

				break;
        }
    }

	private void ActivateHighPassFilter(AudioSource audioSource, bool enable = true)
    {
		var filter = audioSource.gameObject.GetComponent<AudioHighPassFilter>();

		if(filter == null)
        {
			if(enable)
            {
				// Add filter if it doesn't exist already
				filter = audioSource.gameObject.AddComponent<AudioHighPassFilter>();
				filter.cutoffFrequency = 1200;
			}
        }
        else if(!enable)
        {
			// Remove filter
			Destroy(filter);
        }

		// The flag applies to the whole manager, so later FadeMusicIn calls put the filter on new
		// sources too.
		highPassFilterEnabled = enable;
    }

	private void ActivateLowPassFilter(AudioSource audioSource, bool enable = true)
	{
		var filter = audioSource.gameObject.GetComponent<AudioLowPassFilter>();

		if (filter == null)
		{
			if (enable)
			{
				// Add filter if it doesn't exist already
				filter = audioSource.gameObject.AddComponent<AudioLowPassFilter>();
				filter.cutoffFrequency = 1200;
			}
		}
		else if (!enable)
		{
			// Remove filter
			Destroy(filter);
		}

		lowPassFilterEnabled = enable;
	}

	private void InitialiseUIAudio()
		{
			var uiAudioSourcesContainer = new GameObject("UIAudioSources");
			gameObject.AddChild(uiAudioSourcesContainer);

			for (int i = 0; i < uiAudioSourcePoolSize; ++i)
			{
				uiAudioSourcePool.Add(CreateNewAudioSource(uiAudioSourcesContainer));
			}
		}

	//catalogue ui audio clips and add them as they are instantiated
	Dictionary<string, UIAudioInitialiser.UIAudioClip> uiAudioClips = new Dictionary<string, UIAudioInitialiser.UIAudioClip>();

		public void AddUIAudioClip(string clipID, UIAudioInitialiser.UIAudioClip clip)
		{
			// The first registration of an id wins; later ones are ignored.
			if (!uiAudioClips.ContainsKey(clipID))
			{
				uiAudioClips.Add(clipID, clip);
				DebugAudio("Added UIAudioClip " + clipID + " to AudioManager dictionary");
			}
		}

		public void RemoveUIAudioClip(string clipID)
		{
			if (uiAudioClips.ContainsKey(clipID))
			{
				uiAudioClips.Remove(clipID);
				DebugAudio("Removed UIAudioCLip " + clipID + " from AudioManager dictionary.");
			}
		}

		List<AudioSource> uiAudioSourcePool = new List<AudioSource>();

		AudioSource GetUIAudioSourceFromPool()
		{

			for (int i = 0; i < uiAudioSourcePool.Count; ++i)
			{
				if (!uiAudioSourcePool[i].isPlaying)
				{
					return uiAudioSourcePool[i];
				}
			}

			// When all 20 sources are busy, the first one is reused and its current sound is cut
			// off.
			return uiAudioSourcePool[0];
		}

		public void PlayUIAudio(string clipID, string itemSoundID = "", bool itemSoundUsesDelay = false, float delayTime = 0)
		{
			float itemSoundDelay = 0;

			if (uiAudioClips.ContainsKey(clipID))
			{
				UIAudioInitialiser.UIAudioClip clip = uiAudioClips[clipID];
				// Work out the delay time
				var t = delayTime + clip.delayTime;
				StartCoroutine(PlayUIAudioCoroutine(clip, t));
				itemSoundDelay = itemSoundUsesDelay ? clip.delayTime : 0;
			}
			else
			{
				DebugAudio("Couldn't find UIAudioClip " + clipID + " to play.");
			}

			// Play any item sound that's supposed to be played at the same time
			PlayItemSound(itemSoundID, itemSoundDelay);
		}

		IEnumerator PlayUIAudioCoroutine(UIAudioInitialiser.UIAudioClip clip, float delayTime)
		{
			if (delayTime > 0)
			{
				yield return new WaitForSeconds(delayTime);
			}

			var source = GetUIAudioSourceFromPool();
			source.volume = clip.volume;
			source.clip = clip.clip;
			source.loop = clip.loop;

			source.Play();
		}

		public void PlayItemSound(string soundID, float delay = 0)
		{
			if (!string.IsNullOrEmpty(soundID))
			{
				Debug.Log("[AUDIO UI] Play Item Sound " + soundID);

				if(!IsInProcessOfBeingLoaded(soundID) && !ExistsInSoundEffectsPool(soundID))
				{
					// As in RequestAndPlaySound, the key enters loadingSoundEffects before
					// PlaySound runs, so the play waits for this load. The playTimeout of 1 drops
					// the sound if its group takes a second or more to appear.
					AddToSoundEffectsPool(soundID, RequestType.SoundEffectBundleCritical);
				}

				if (delay > 0)
				{
					StartCoroutine(PlayItemSoundDelay(soundID, delay));
				}
				else
				{
					Transform tr = gameObject.transform;
					if (ExplorableRoomLogic.instance)
						tr = ExplorableRoomLogic.instance.localPlayer.transform;

					PlaySound(soundID, tr, 1, 1);
				}
			}
		}

		private IEnumerator PlayItemSoundDelay(string soundID, float delay)
		{
			yield return new WaitForSeconds(delay);
			Transform tr = gameObject.transform;
			if (ExplorableRoomLogic.instance)
				tr = ExplorableRoomLogic.instance.localPlayer.transform;
			PlaySound(soundID, tr);
		}

		/// <summary>
		/// Must be run with StartCoroutine, and roomMusicAudioSource must be set because
		/// SuspendMusic dereferences it. The music pauses rather than stops, so it resumes at the
		/// same position.
		/// </summary>
		public IEnumerator PlayUIMusicStinger(string clipID, float timeRoomMusicPaused = 0, float delayTime = 0)
		{
			// Stinger audio clips can be very short, so we want to pause the music for a certain amount of time
			PlayUIAudio(clipID, string.Empty, false, delayTime);

			if (delayTime > 0)
			{
				yield return new WaitForSeconds(delayTime);
			}

			SuspendMusic((roomMusicAudioSource));
			yield return new WaitForSeconds(timeRoomMusicPaused);
			ResumeMusic((roomMusicAudioSource));
		}

	public void StopUIAudio(string clipID, float delayTime = 0)
    {
		StartCoroutine(StopUIAudioCoroutine(clipID, delayTime));
    }

	private IEnumerator StopUIAudioCoroutine(string clipID, float delayTime)
    {
		if(delayTime > 0)
        {
			yield return new WaitForSeconds(delayTime);
        }

		if (uiAudioClips.ContainsKey(clipID))
		{
			UIAudioInitialiser.UIAudioClip uiAudioClip = uiAudioClips[clipID];
			foreach (var source in uiAudioSourcePool)
			{
				// Matches by clip reference, so every pooled source playing this clip is stopped.
				if (source.isPlaying && source.clip == uiAudioClip.clip)
				{
					source.Stop();
				}
			}
		}
		else
		{
			DebugAudio("Couldn't find UIAudioClip " + clipID + " to stop.");
		}
	}

	/// <summary>
	/// Returns an empty string when no mapping matches, which PlayItemSound treats as "no sound". A
	/// weapon with an unlisted subcategory falls through to the empty string, while unlisted
	/// clothing uses the clothing sound.
	/// </summary>
	public string GetDefaultItemSound(Item.ItemDefn defn)
	{
		switch (defn.category)
		{
			case Item.ItemCategory.DyePack:
				return "SND_Item_Dye";

			case Item.ItemCategory.Weapon:
				switch (defn.subCategory)
				{
					case "Dueling":
						return "SND_Item_Weapon_Dueling";
					case "Hammer":
						return "SND_Item_Weapon_Hammer";
					case "Pistol":
					case "Rifle":
					case "Gauntlet":
						return "SND_Item_Weapon_Rifle";
				}
				break;

			case Item.ItemCategory.Clothes:
				switch (defn.subCategory)
				{
					case "Body":
						return "SND_Item_Clothing";
					case "Hat":
						return "SND_Item_Hat";
					case "Mask":
						return "SND_Item_Mask";
				}

				return "SND_Item_Clothing";
		}

		return string.Empty;
	}

	public bool FogAudioEffectsInitialised
	{
		get;
		private set;
	}

	private AudioSource fogEffectAudioSource;
	private AudioClip fogEffectAudioClip;
	private void InitialiseFogAudio()
    {
		var fogEffectSourceContainer = new GameObject("FogAudioEffect");
		gameObject.AddChild(fogEffectSourceContainer);
		fogEffectAudioSource = CreateNewAudioSource(fogEffectSourceContainer);
		fogEffectAudioSource.loop = true;
	}

	private AvatarListenerAdjustment audioListener;
	private AudioLowPassFilter fogEffectLowPassFilter;
	private AudioReverbFilter fogEffectReverbFilter;

	private IEnumerator InitialiseFogAudioListenerEffectsCoroutine()
    {
		// ResetFogAudioEffects does nothing while this flag is false, so it cannot reach filters
		// that are not there yet.
		FogAudioEffectsInitialised = false;

		while (!ExplorableRoomLogic.instance.IsReady)
		{
			yield return null;
		}

		while (!(audioListener = ExplorableRoomLogic.instance.listener))
		{
			yield return null;
		}

		// Existing filters on the listener are reused rather than duplicated.
		if (!(fogEffectLowPassFilter = audioListener.gameObject.GetComponent<AudioLowPassFilter>()))
		{
			fogEffectLowPassFilter = audioListener.gameObject.AddComponent<AudioLowPassFilter>();
		}
		if (!(fogEffectReverbFilter = audioListener.GetComponent<AudioReverbFilter>()))
		{
			fogEffectReverbFilter = audioListener.gameObject.AddComponent<AudioReverbFilter>();
		}

		ResetFogAudioEffects();

		FogAudioEffectsInitialised = true;
	}
	
	public void InitialiseFogAudioListenerEffects()
    {
		StartCoroutine(InitialiseFogAudioListenerEffectsCoroutine());
	}

	public void ResetFogAudioEffects()
    {
		if (!FogAudioEffectsInitialised)
		{
			return;
		}

		if (fogEffectReverbFilter == null)
			return;

		// Reset settings
		fogEffectReverbFilter.reverbPreset = AudioReverbPreset.Drugged;
		fogEffectReverbFilter.reverbPreset = AudioReverbPreset.User;
		SetFogAudioEffects(-10000, 22000, 0, false);
	}

	public void SetFogAudioClip(string clip)
    {
		if(fogEffectAudioClip != null && fogEffectAudioClip.name == clip)
        {
			return;
        }

		// A failed load leaves fogEffectAudioClip null, so a later call with the same name tries
		// the load again.
		fogEffectAudioClip = Resources.Load<AudioClip>("Audio/" + clip);
		fogEffectAudioSource.clip = fogEffectAudioClip;

		if (fogEffectAudioSource.clip == null)
		{
			Debug.Log("[AUDIO.FOG] Failed to load fog audio clip from resources.");
			return;
		}
	}

	/// <summary>
	/// Call this only after the listener filters exist; it dereferences them without a check.
	/// </summary>
	public void SetFogAudioEffects(float reverbLevel, float cutoffFrequency, float volume, bool effectsEnabled = true)
    {
		fogEffectReverbFilter.reverbLevel = reverbLevel;
		fogEffectLowPassFilter.cutoffFrequency = cutoffFrequency;
		fogEffectAudioSource.volume = volume;

		// Filters don't work on all platforms.
		fogEffectReverbFilter.enabled = false;
		fogEffectLowPassFilter.enabled = false;

		// Play it if not playing already
		if (fogEffectAudioSource.clip == null)
		{
			Debug.Log("[AUDIO.FOG] Tried to play fog audio source but no clip was selected.");
			return;
		}

		// Volume 0 stops the source. Any other volume starts it only if it is not already playing.
		if(volume == 0)
        {
			fogEffectAudioSource.Stop();
        }
		else if(!fogEffectAudioSource.isPlaying)
        {
			fogEffectAudioSource.Play();
		}
		
	}

	/// <summary>
	/// These are relative changes. For example, a volume of 0.5 with volumeDifference 0.1 becomes
	/// 0.6.
	/// </summary>
	public void UpdateFogAudioEffects(float reverbLevelDifference, float cutoffFrequencyDifference, float volumeDifference)
    {
		fogEffectReverbFilter.reverbLevel += reverbLevelDifference;
		fogEffectLowPassFilter.cutoffFrequency += cutoffFrequencyDifference;
		fogEffectAudioSource.volume += volumeDifference;
	}

	public float GetCurrentFogAudioListenerEffectReverbLevel()
    {
		return fogEffectReverbFilter.reverbLevel;
	}

	public float GetCurrentFogAudioListenerEffectCutoffFrequency()
	{
		return fogEffectLowPassFilter.cutoffFrequency;
	}

	public float GetCurrentFogAudioListenerEffectVolume()
	{
		return fogEffectAudioSource.volume;
	}

	/// <summary>
	/// Each level prints only when its flag is set, and all flags start false. The color tags are
	/// Unity console rich text.
	/// </summary>
	public void DebugAudio(string logString, DebugType debugType = DebugType.Deep)
	{
		string tempLogString = "<color=#ffffffff><b>[AR.AUDIO] - </b></color>" + logString;

		switch(debugType)
		{
		case DebugType.Fail:
			if (debug_fails)
			{
				Debug.Log("<color=#ff0000ff>" + tempLogString + "</color>");
			}
			break;
		case DebugType.Success:
			if (debug_success)
			{
				Debug.Log("<color=#008000ff>" + tempLogString + "</color>");
			}
			break;
		case DebugType.Deep:
			if (debug_deep)
			{
				Debug.Log("<color=#c0c0c0ff>" + tempLogString + "</color>");
			}
			break;
		}
	}
}
