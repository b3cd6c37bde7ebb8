/*
 * Keeps the player's current character level and a cache of per-level data fetched from the
 * server, and raises level-ups when RP reaches the threshold. Instance creates a persistent object
 * on first use, and its Awake waits for user items and the expected zone before requesting stats.
 * ProcessRpChange checks WantsToLevelUp and advances one level at a time. LevelUp grants rewards,
 * fires LevelUpEvent, re-fetches stats to refresh the cache and records tracking events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Item;
using QuestSystem;
using Sfs2X;

/// <summary>
/// Manager that does stats stuff and makes it easier to cache :)
/// </summary>
public class StatsManager : UnityEngine.MonoBehaviour
{
    private static StatsManager instance;
    private readonly GameEvent<int> levelUpEvent = new GameEvent<int>();
    private List<CharacterLevelData> cachedLevelData = new List<CharacterLevelData>(); 


    //////////////////////////////////////////////////////////////////
    // Properties

    public static StatsManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Created lazily and kept across scene loads, so the cache and current level
                // survive scene changes.
                var go = new UnityEngine.GameObject("_StatsManager");
                instance = go.AddComponent<StatsManager>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    public static bool Exists
    {
        get
        {
            // Uses Unity's object-to-bool conversion, so this is false both before creation and
            // after the object is destroyed.
            return instance;
        }
    }

    public bool IsInitialized { get; private set; }

    public int CurrentLevel { get; private set; }

    public ISubscribableGameEvent<int> LevelUpEvent
    {
        get
        {
            return this.levelUpEvent;
        }
    }

    private SmartFox SmartFox
    {
        get
        {
            return Singleton<GameCore>.Instance.SmartFox;
        }
    }


    //////////////////////////////////////////////////////////////////
    // Events

    private void Awake()
    {
        StartCoroutine(InitializeCoroutine());
    }

    //////////////////////////////////////////////////////////////////
    // Methods
    private IEnumerator InitializeCoroutine()
    {
        // Reset first so ReInit starts from an empty cache and level 0, and callers see
        // IsInitialized false until the new reply arrives.
        IsInitialized = false;

        if (cachedLevelData.Count > 0)
        {
            cachedLevelData.Clear();
        }

        CurrentLevel = 0;

        // Polls once per frame until the user's items are ready and the client is in one specific
        // zone; there is no timeout.
        while (!ItemManager.Instance.IsUserItemsReady
               || Singleton<GameCore>.Instance.SmartFox.CurrentZone != "Aetherlight")
        {
            yield return null;
        }

        // With no local user no request is sent, so IsInitialized stays false.
        if (SmartFox.MySelf != null)
        {
            // hit the server with a call to get the user's level stats
            TAExtensionRequestUtility.GetUserStats(this.SmartFox, (stats) =>
            {

                if (stats == null)
                {
                    UnityEngine.Debug.LogWarning(
                        "[STATS.MANAGER] Be careful, stats manager did not initialize correctly");
                }
                else
                {
                    AddToLevelDataCache(stats.LevelData);
                    CurrentLevel = stats.CurrentLevel;
                }

                // Set even when stats is null, so IsInitialized means the reply arrived, not that
                // the cache is filled.
                this.IsInitialized = true;

            }, this.SmartFox.MySelf.Name);
        }
    }

    public void AddToLevelDataCache(IEnumerable<CharacterLevelData> levelData)
    {
        if (levelData == null) return;

        foreach (CharacterLevelData lvlData in levelData)
        {
            // delete the old data from the cache
            CharacterLevelData data = lvlData;
            // Entries are replaced by Id, so each level appears at most once and the newest data
            // wins.
            this.cachedLevelData.RemoveAll(l => l.Id == data.Id);
            this.cachedLevelData.Add(data);
        }
    }

    public CharacterLevelData GetCachedLevelData(int levelId)
    {
        return this.cachedLevelData.Find(d => d.Id == levelId);
    }

    // Should be called when RP amounts change
    public void ProcessRpChange()
    {
        if (WantsToLevelUp())
        {
            // Advances only one level per call; a player with enough RP for two levels needs
            // another call to rise again.
            LevelUp(this.CurrentLevel + 1);

        }
    }

    private void LevelUp(int newLevel)
    {
        CharacterLevelData currentLevelData = this.cachedLevelData.Find(l => l.Id == this.CurrentLevel);
        CharacterLevelData newLevelData = this.cachedLevelData.Find(l => l.Id == newLevel);

        // Both the level being left and the target level must be cached, or nothing changes.
        if (currentLevelData == null || newLevelData == null)
        {
            UnityEngine.Debug.LogError(
                "[STATS.MANAGER] Can't level up because haven't yet cached the level data for new or old levels");
            return;
        }

        this.CurrentLevel = newLevelData.Id;

        // process level up rewards
        if (!string.IsNullOrEmpty(currentLevelData.Rewards))
        {
            XMLNode xml = Xml.XMLNodeHandler.convert(currentLevelData.Rewards);
            Package rewards = Package.FromXml(xml);
            ItemManager.Instance.AddPackage(rewards);
        }


        this.levelUpEvent.Fire(this.CurrentLevel);
        // Runs after the level is raised so the server's level can be compared with the new one.
        CheckStatsAreSynced();

        var levelKey = "LevelUp";

        var plist = new Plist();
        plist.Add("level", CurrentLevel);

        Log.TrackEvent(levelKey, plist);
        Log.TrackGA("LevelUp", CurrentLevel);
    }

    private void CheckStatsAreSynced()
    {
        // hit the server with a call to get the user's level stats
        TAExtensionRequestUtility.GetUserStats(this.SmartFox, (stats) =>
        {

            // if the two stats do not match then something is wrong and we don't want to re-cache the values
            if (stats == null || this.CurrentLevel != stats.CurrentLevel)
            {
                // A mismatch leaves the current cache unchanged.
                return;
            }

            // Otherwise re-cache everything we have from Server
            StatsManager.Instance.AddToLevelDataCache(stats.LevelData);

        }, this.SmartFox.MySelf.Name);
    }

    public void ReInit()
    {
        StartCoroutine(InitializeCoroutine());
    }

    /// <summary>
    /// Determines whether the user wants to level up
    /// </summary>
    public bool WantsToLevelUp()
    {
        CharacterLevelData currentLevelData = GetCachedLevelData(this.CurrentLevel);

        if (currentLevelData == null)
        {
            return false;
        }

        // At the cap this returns false whatever the RP.
        if (currentLevelData.Id == GetLevelCap())
        {
            return false;
        }

        // Example: at level 3 with RequiredRP 500, an RP count of 520 returns true and
        // ProcessRpChange moves to level 4.
        return ItemManager.Instance.RP.Count >= currentLevelData.RequiredRP;
    }

    public int GetLevelCap()
    {
        // The cap is read from the current quest episode on each call.
        return QuestManager.Instance.CurrentEpisode.MaxCharLevelId;
    }

}
