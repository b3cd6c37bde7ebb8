/*
 * Shows the player's level and reward points against the points that level requires. It refreshes
 * on enable, once more after item and stats data are ready, and on each level-up or point-change
 * event.
 */
using UnityEngine;
using System.Collections;
using Item;
using System;

[UnityEngine.RequireComponent(typeof(UILabel))]
public class RpDebugDisplay : UnityEngine.MonoBehaviour
{
    private UILabel label;

    private void Awake()
    {
        label = GetComponent<UILabel>();
    }

    private IEnumerator Start()
    {
        while (!ItemManager.Instance.IsUserItemsReady || !StatsManager.Instance.IsInitialized) yield return null;

        UpdateDisplay(StatsManager.Instance.CurrentLevel, ItemManager.Instance.RP.Count);
    }

    private void OnEnable()
    {
        UpdateDisplay(StatsManager.Instance.CurrentLevel, ItemManager.Instance.RP.Count);

        StatsManager.Instance.LevelUpEvent.Subscribe(OnLevelUp);
        ItemManager.Instance.RPChangedEvent.Subscribe(OnRpChange);
    }

    private void OnDisable()
    {
        // Unsubscribes only when both managers still exist; if either is gone, neither handler is
        // removed.
        if (StatsManager.Exists && ItemManager.Exists)
        {
            StatsManager.Instance.LevelUpEvent.Unsubscribe(OnLevelUp);
            ItemManager.Instance.RPChangedEvent.Unsubscribe(OnRpChange);
        }
    }

    private void OnLevelUp(int newLevel)
    {
        UpdateDisplay(newLevel, ItemManager.Instance.RP.Count);
    }

    private void OnRpChange(int newAmount)
    {
        UpdateDisplay(StatsManager.Instance.CurrentLevel, newAmount);
    }

    private void UpdateDisplay(int currLevel, int currRp)
    {
        var levelData = StatsManager.Instance.GetCachedLevelData(currLevel);
        // With no cached data for the level the requirement shows as -1, e.g. "Level 5\n40/-1RP".
        var rpRequired = levelData == null ? -1 : levelData.RequiredRP;

        label.text = string.Format("Level {0}\n{1}/{2}RP",
            currLevel,
            currRp,
            rpRequired);
    }
}
