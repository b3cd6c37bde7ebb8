using Item;
using UnityEngine;

/// <summary>
/// Shown when the battle is won: the stars earned, the rating bar, and the items won (rewards
/// first, then the other items), each with its quantity. Closing it lets the battle leave the
/// room.
/// </summary>
public class UIBattleWinPanel : UIGamePanel
{
	public GameObject[] Stars;
	public UISprite RatingBar;
	public UIGrid RewardGrid;
	public GameObject RewardItemPrefab;

	/// <summary>
	/// Keys and quantities are parallel arrays; a key without a quantity counts 1. Null arrays
	/// add nothing.
	/// </summary>
	public void Populate(float rating, int stars, string[] rewardItemKeys, int[] rewardQuantities, string[] otherItemKeys, int[] otherItemQuantities)
	{
		if (Stars != null)
		{
			for (int i = 0; i < Stars.Length; i++)
			{
				if (Stars[i]) Stars[i].SetActive(i < stars);
			}
		}

		if (RatingBar) RatingBar.fillAmount = Mathf.Clamp01(rating);

		AddItems(rewardItemKeys, rewardQuantities);
		AddItems(otherItemKeys, otherItemQuantities);

		if (RewardGrid) RewardGrid.Reposition();
	}

	public void OnCloseButtonPress()
	{
		Hide();
	}

	private void AddItems(string[] keys, int[] quantities)
	{
		if (keys == null || RewardGrid == null || RewardItemPrefab == null) return;

		for (int i = 0; i < keys.Length; i++)
		{
			if (string.IsNullOrEmpty(keys[i])) continue;

			int quantity = (quantities != null && i < quantities.Length) ? quantities[i] : 1;
			GameObject entry = NGUITools.AddChild(RewardGrid.gameObject, RewardItemPrefab);
			entry.name = keys[i];

			UIUserItem uiItem = entry.GetComponentInChildren<UIUserItem>();
			if (uiItem) uiItem.SetItem(new UserItem(keys[i], quantity));

			UILabel quantityLabel = entry.GetComponentInChildren<UILabel>();
			if (quantityLabel) quantityLabel.text = "x" + quantity;
		}
	}
}
