using System;
using System.Collections;
using UnityEngine;
using Item;

/// <summary>
/// The HUD's RP bar: how far the player's RP has come from the current level's start to the RP
/// the level needs. The bar slides to each new value. On a level up it fills first; the level-up
/// panel then empties it and it slides to the new level's share.
/// </summary>
public class UIRPBar : UIHUDElement
{
	public UIProgressBar slider;
	public UILabel levelLabel;

	// Share of the bar per second.
	public float fillSpeed = 0.5f;

	private float targetValue;
	private bool holdingFull;
	private Action onFilled;

	public bool IsSliderMoving
	{
		// A hidden bar does not move, so nobody waits for it.
		get { return slider != null && gameObject.activeInHierarchy && slider.value != targetValue; }
	}

	void Awake()
	{
		ItemManager.Instance.RPChangedEvent.Subscribe(OnRPChange);
		StatsManager.Instance.LevelUpEvent.Subscribe(OnLevelUp);
	}

	void OnDestroy()
	{
		if (ItemManager.Exists)
		{
			ItemManager.Instance.RPChangedEvent.Unsubscribe(OnRPChange);
		}
		if (StatsManager.Exists)
		{
			StatsManager.Instance.LevelUpEvent.Unsubscribe(OnLevelUp);
		}
	}

	protected override void Start()
	{
		base.Start();
		StartCoroutine(ShowLevelCoroutine());
	}

	// The level and its share are shown once the stats have come (the bar may wake before them).
	private IEnumerator ShowLevelCoroutine()
	{
		while (!StatsManager.Instance.IsInitialized)
		{
			yield return null;
		}
		targetValue = LevelShare();
		if (slider != null)
		{
			slider.value = targetValue;
		}
		UpdateLevelLabel();
	}

	void Update()
	{
		if (slider == null)
		{
			CallOnFilled();
			return;
		}
		if (slider.value != targetValue)
		{
			float step = fillSpeed * Time.deltaTime;
			float gap = targetValue - slider.value;
			slider.value = Mathf.Abs(gap) <= step ? targetValue : slider.value + Mathf.Sign(gap) * step;
		}
		if (holdingFull && slider.value >= 1f)
		{
			CallOnFilled();
		}
	}

	/// <summary>
	/// Fills the bar, then calls onComplete (once).
	/// </summary>
	public void AnimateToLevelUp(Action onComplete)
	{
		holdingFull = true;
		targetValue = 1f;
		onFilled = onComplete;
		if (slider != null && !gameObject.activeInHierarchy)
		{
			slider.value = 1f;
		}
		if (slider == null || slider.value >= 1f)
		{
			CallOnFilled();
		}
	}

	/// <summary>
	/// Empties the bar and lets it slide to the share of the level now reached.
	/// </summary>
	public void AnimateFromlevelUp()
	{
		holdingFull = false;
		onFilled = null;
		if (slider != null)
		{
			slider.value = 0f;
		}
		targetValue = LevelShare();
		UpdateLevelLabel();
	}

	private void OnRPChange(int amount)
	{
		if (!holdingFull)
		{
			targetValue = LevelShare();
		}
	}

	// The bar stays full from the level up until the level-up panel has been seen.
	private void OnLevelUp(int newLevel)
	{
		holdingFull = true;
		targetValue = 1f;
	}

	private void CallOnFilled()
	{
		Action callback = onFilled;
		onFilled = null;
		if (callback != null)
		{
			callback();
		}
	}

	private void UpdateLevelLabel()
	{
		if (levelLabel != null && StatsManager.Exists)
		{
			levelLabel.text = StatsManager.Instance.CurrentLevel.ToString();
		}
	}

	/// <summary>
	/// (RP - RP the previous level needed) / (RP this level needs - RP the previous level needed),
	/// 0 to 1; 0 before the level data is known.
	/// </summary>
	private float LevelShare()
	{
		if (!StatsManager.Exists || !ItemManager.Exists || !ItemManager.Instance.IsUserItemsReady)
		{
			return 0f;
		}
		CharacterLevelData level = StatsManager.Instance.GetCachedLevelData(StatsManager.Instance.CurrentLevel);
		if (level == null)
		{
			return 0f;
		}
		CharacterLevelData previous = StatsManager.Instance.GetCachedLevelData(StatsManager.Instance.CurrentLevel - 1);
		int start = previous != null ? previous.RequiredRP : 0;
		int span = level.RequiredRP - start;
		if (span <= 0)
		{
			return 1f;
		}
		return Mathf.Clamp01((ItemManager.Instance.RP.Count - start) / (float)span);
	}
}
