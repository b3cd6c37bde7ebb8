// Stands in for DarkTonic Master Audio: sound groups are the children of the MasterAudio object (variations are
// their children, each with an AudioSource); it keeps volumes, pitches (recorded only), mutes and what is playing,
// and waits out each sound's clip. Nothing is heard. A DynamicSoundGroupCreator (the root of a sound bundle) hands its
// groups to the MasterAudio object as it wakes.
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
    readonly Dictionary<string, float> mSettings = new Dictionary<string, float>(); // "group" volume, "group/variation:volume|pitch"
    readonly HashSet<string> mMuted = new HashSet<string>();
    readonly List<Playing> mPlaying = new List<Playing>();

    public static MasterAudio SafeInstance => mInstance != null ? mInstance : (mInstance = FindObjectOfType<MasterAudio>());

    public static MasterAudio Instance
    {
        get
        {
            if (SafeInstance == null) Debug.LogError("There is no MasterAudio object in the scene");
            return SafeInstance;
        }
    }

    void Awake() { mInstance = this; }

    static Transform Group(string sType) => SafeInstance == null || string.IsNullOrEmpty(sType) ? null : SafeInstance.transform.Find(sType);

    static float Setting(string key)
    {
        float v;
        return SafeInstance != null && SafeInstance.mSettings.TryGetValue(key, out v) ? v : 1f;
    }

    public static bool SoundGroupExists(string sType) => Group(sType) != null;

    public static void StopAllOfSound(string sType) { Stop(p => p.group == sType); }

    public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType) { Stop(p => p.group == sType && p.source == sourceTrans); }

    static void Stop(System.Predicate<Playing> match)
    {
        if (SafeInstance == null) return;
        foreach (Playing p in SafeInstance.mPlaying.FindAll(match)) p.stopped = true;
        SafeInstance.mPlaying.RemoveAll(match);
    }

    public static void MuteGroup(string sType) { if (SafeInstance != null) SafeInstance.mMuted.Add(sType); }

    public static void UnmuteGroup(string sType) { if (SafeInstance != null) SafeInstance.mMuted.Remove(sType); }

    // The group's volume moves linearly to newVolume over fadeTime seconds.
    public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
    {
        if (SafeInstance != null) SafeInstance.StartCoroutine(SafeInstance.Fade(sType, newVolume, fadeTime));
    }

    IEnumerator Fade(string sType, float newVolume, float fadeTime)
    {
        float start = Setting(sType);
        for (float t = 0f; t < fadeTime; t += Time.deltaTime)
        {
            mSettings[sType] = Mathf.Lerp(start, newVolume, t / fadeTime);
            yield return null;
        }
        mSettings[sType] = newVolume;
    }

    public static void ChangeVariationVolume(string sType, bool changeAllVariations, string variationName, float volume)
    {
        SetVariation(sType, changeAllVariations, variationName, ":volume", volume);
    }

    public static void ChangeVariationPitch(string sType, bool changeAllVariations, string variationName, float pitch)
    {
        SetVariation(sType, changeAllVariations, variationName, ":pitch", pitch);
    }

    static void SetVariation(string sType, bool all, string variationName, string what, float value)
    {
        Transform group = Group(sType);
        if (group == null) return;
        foreach (Transform v in group)
            if (all || v.name == variationName) SafeInstance.mSettings[sType + "/" + v.name + what] = value;
    }

    // Plays a variation of the group (the named one, else the first) from unknownTime seconds into its clip,
    // after delaySoundTime, and returns when the clip has run out or the sound was stopped.
    public static IEnumerator PlaySoundAtTransformAtTimeAndWaitUntilFinished(string sType, float unknownTime, Transform sourceTrans, float volumePercentage, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
    {
        Transform group = Group(sType);
        Transform variation = group == null ? null : !string.IsNullOrEmpty(variationName) ? group.Find(variationName) : group.childCount > 0 ? group.GetChild(0) : group;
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
            string key = sType + "/" + variation.name;
            src.volume = ma.mMuted.Contains(sType) ? 0f : volumePercentage * Setting(sType) * Setting(key + ":volume");
            src.Play();
            if (src.clip != null) length = src.clip.length - unknownTime;
        }
        for (float t = 0f; t < length && !playing.stopped; t += Time.deltaTime) yield return null;
        if (src != null) src.Stop();
        ma.mPlaying.Remove(playing);
    }
}

// The sound groups a bundle brings: its children become groups of the scene's MasterAudio.
public class DynamicSoundGroupCreator : MonoBehaviour
{
    void Awake()
    {
        MasterAudio ma = MasterAudio.Instance;
        if (ma == null) return;
        var groups = new List<Transform>();
        foreach (Transform group in transform) groups.Add(group);
        foreach (Transform group in groups) group.parent = ma.transform;
    }
}
