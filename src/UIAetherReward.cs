/*
 * Aether reward slot; UIQuestRewardsManager activates it and passes the amount to Populate.
 */
using UnityEngine;

public class UIAetherReward : MonoBehaviour {

	public void Populate(int amount)
	{

	}

}
