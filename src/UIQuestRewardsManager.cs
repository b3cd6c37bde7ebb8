/*
 * Shows a reward package: the aether and RP widgets are switched on only for positive amounts,
 * item slots are filled in order until either the slots or the items run out, and the grid is then
 * recentred.
 */
using Bundles;
using Requests;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIQuestRewardsManager : MonoBehaviour
{
	public UIGrid grid;
	Item.Package rewards;
	public UIAetherReward aetherReward;
	public UIRPReward rpReward;
	public List<UIUserItem> itemRewards;

	public void Populate(Item.Package rewards)
	{
		if (rewards == null)
		{
			return;
		}

		this.rewards = rewards;
		PopulateWithAether();
		PopulateWithRP();
		
		PopulateWithItems();
		CenterRewards();
	}

	void PopulateWithAether()
	{
		if (rewards.Aether <= 0) {
			return;
		}

		aetherReward.gameObject.SetActive(true);
		aetherReward.Populate(rewards.Aether);
	}

	void PopulateWithRP()
	{
		if (rewards.RP <= 0) {
			return;
		}

		rpReward.gameObject.SetActive(true);
		rpReward.Populate(rewards.RP);
	}

	void PopulateWithItems()
	{
		var itemList = rewards.Items.ToList();
		for (int i = 0; i < itemRewards.Count && i < itemList.Count; i++)
		{
			itemRewards[i].gameObject.SetActive(true);
			itemRewards[i].SetItem(itemList[i].ToUserItem(), false, false, RequestType.UITextureBundleCritical);
		}
	}

	public void RefreshItemRewards()
	{
		foreach (var i in itemRewards)
		{
			i.ReloadItem();
		}
	}

	public void CenterRewards()
	{
		grid.Reposition();
		// Offsets the grid so its children sit centred on zero: with 3 children and cellWidth 100,
		// the start is -100, which puts the middle cell at 0.
		float startPos = -((grid.GetChildren().Count - 1) * grid.cellWidth * 0.5f);
		grid.transform.SetXPosLocal(startPos);
	}
}
