/*
 * Shows an RP reward amount as plain number text in its label.
 */
using UnityEngine;

public class UIRPReward : MonoBehaviour {

	public UILabel amountLabel;
	
	public void Populate(int amount)
	{
		amountLabel.text = amount.ToString();
	}

}
