// Stands in for DarkTonic Master Audio: sound groups are the children of the MasterAudio object (variations are
// their children); it keeps volumes, pitches, mutes and what is playing, and waits out each sound. Nothing is heard.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
    class Playing
    {
        public string group;
        public Transform source;
        public bool stopped;
    }

    static MasterAudio mInstance;
    readonly Dictionary<string, float> mGroupVolume = new Dictionary<string, float>();
    readonly HashSet<string> mMuted = new HashSet<string>();
    readonly Dictionary<string, float> mVariationVolume = new Dictionary<string, float>();
    readonly Dictionary<string, float> mVariationPitch = new Dictionary<string, float>();
    readonly List<Playing> mPlaying = new List<Playing>();

    public static MasterAudio Instance
    {
        get
        {
            MasterAudio ma = SafeInstance;
            if (ma == null) Debug.LogError("There is no MasterAudio object in the scene");
            return ma;
        }
    }

    public static MasterAudio SafeInstance
    {
        get
        {
            if (mInstance == null) mInstance = FindObjectOfType<MasterAudio>();
            return mInstance;
        }
    }

    void Awake()
    {
        mInstance = this;
    }

    static Transform Group(string sType)
    {
        MasterAudio ma = SafeInstance;
        return ma == null || string.IsNullOrEmpty(sType) ? null : ma.transform.FindChild(sType);
    }

    public static bool SoundGroupExists(string sType) => Group(sType) != null;

    static float GetGroupVolume(string sType)
    {
        MasterAudio ma = SafeInstance;
        float v;
        return ma != null && ma.mGroupVolume.TryGetValue(sType, out v) ? v : 1f;
    }

    public static void StopAllOfSound(string sType)
    {
        Stop(p => p.group == sType);
    }

    public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
    {
        Stop(p => p.group == sType && p.source == sourceTrans);
    }

    static void Stop(System.Predicate<Playing> match)
    {
        MasterAudio ma = SafeInstance;
        if (ma == null) return;
        foreach (Playing p in ma.mPlaying.FindAll(match)) p.stopped = true;
        ma.mPlaying.RemoveAll(match);
    }

    public static void MuteGroup(string sType)
    {
        if (SafeInstance != null) SafeInstance.mMuted.Add(sType);
    }

    public static void UnmuteGroup(string sType)
    {
        if (SafeInstance != null) SafeInstance.mMuted.Remove(sType);
    }

    // The group's volume moves linearly to newVolume over fadeTime seconds.
    public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
    {
        MasterAudio ma = SafeInstance;
        if (ma == null) return;
        if (fadeTime <= 0f) ma.mGroupVolume[sType] = newVolume;
        else ma.StartCoroutine(ma.Fade(sType, newVolume, fadeTime));
    }

    IEnumerator Fade(string sType, float newVolume, float fadeTime)
    {
        float start = GetGroupVolume(sType), elapsed = 0f;
        while (elapsed < fadeTime)
        {
            yield return null;
            elapsed += Time.deltaTime;
            mGroupVolume[sType] = Mathf.Lerp(start, newVolume, elapsed / fadeTime);
        }
    }

    public static void ChangeVariationVolume(string sType, bool changeAllVariations, string variationName, float volume)
    {
        SetVariation(sType, changeAllVariations, variationName, volume, true);
    }

    public static void ChangeVariationPitch(string sType, bool changeAllVariations, string variationName, float pitch)
    {
        SetVariation(sType, changeAllVariations, variationName, pitch, false);
    }

    static void SetVariation(string sType, bool all, string variationName, float value, bool volume)
    {
        Transform group = Group(sType);
        if (group == null) return;
        MasterAudio ma = SafeInstance;
        Dictionary<string, float> table = volume ? ma.mVariationVolume : ma.mVariationPitch;
        foreach (Transform v in group)
        {
            if (!all && v.name != variationName) continue;
            table[sType + "/" + v.name] = value;
            AudioSource src = v.GetComponent<AudioSource>();
            if (volume && src != null) src.volume = value;
        }
    }

    // Plays a variation of the group (the named one, else the first) from startTime into its clip, after
    // delaySoundTime, and returns when the clip has run out or the sound was stopped.
    public static IEnumerator PlaySoundAtTransformAtTimeAndWaitUntilFinished(string sType, float unknownTime, Transform sourceTrans, float volumePercentage, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
    {
        Transform group = Group(sType);
        if (group == null) yield break;
        Transform variation = !string.IsNullOrEmpty(variationName) ? group.FindChild(variationName) : (group.childCount > 0 ? group.GetChild(0) : group);
        if (variation == null) yield break;

        if (delaySoundTime > 0f) yield return new WaitForSeconds(delaySoundTime);
        MasterAudio ma = SafeInstance;
        if (ma == null) yield break;
        Playing playing = new Playing { group = sType, source = sourceTrans };
        ma.mPlaying.Add(playing);
        AudioSource src = variation.GetComponent<AudioSource>();
        float length = 0f;
        if (src != null)
        {
            src.volume = ma.mMuted.Contains(sType) ? 0f : volumePercentage * GetGroupVolume(sType);
            src.Play();
            if (src.clip != null) length = src.clip.length - unknownTime;
        }
        float elapsed = 0f;
        while (elapsed < length && !playing.stopped)
        {
            yield return null;
            elapsed += Time.deltaTime;
        }
        if (src != null) src.Stop();
        ma.mPlaying.Remove(playing);
    }
}
