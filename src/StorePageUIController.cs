/*
 * Shows and hides the store page together with its promo image. It hands products to purchase
 * buttons by position and switches all those buttons on or off together.
 */
using UnityEngine;

public class StorePageUIController : MonoBehaviour
{
	[SerializeField] private GameObject promoImageParent;
	[SerializeField] private PurchaseButtonUIController[] purchaseButtons;

	public void Show(params Product[] products)
	{
		if (promoImageParent)
		{
			promoImageParent.SetActive(true);
		}
		
		gameObject.SetActive(true);

		// Products with no matching button slot are ignored, null slots are skipped, and buttons
		// beyond the product count keep what they had before.
		for (int i = 0; i < products.Length; i++)
		{
			if (i >= purchaseButtons.Length)
			{
				break;
			}

			if (purchaseButtons[i] == null)
			{
				continue;
			}

			purchaseButtons[i].Populate(products[i]);
		}
	}
	
	public void Hide()
	{
		if (promoImageParent)
		{
			promoImageParent.SetActive(false);
		}
		
		gameObject.SetActive(false);
	}
	
	public void EnableButtons(bool enable)
	{
		foreach (PurchaseButtonUIController purchaseButton in purchaseButtons)
		{
			if (purchaseButton == null)
			{
				continue;
			}

			purchaseButton.Enable(enable);
		}
	}
}
