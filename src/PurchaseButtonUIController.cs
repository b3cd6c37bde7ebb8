/*
 * Shows a product's price on a purchase button. Until the product has a non-empty price string, it
 * shows an animated "Loading price" label every frame, and it lets the button be switched on or
 * off.
 */
using System.Collections;
using UnityEngine;

public class PurchaseButtonUIController : MonoBehaviour 
{
	[SerializeField] private UILabel priceLabel;
	[SerializeField] private UIButton button;
	
	private Product product;
	
	private string price;
	
	public void Populate(Product product)
	{
		this.product = product;
		
		price = null;
		StartCoroutine(LoadingPriceCoroutine());
	}
	
	public void Enable(bool enable)
	{
		button.isEnabled = enable;
	}
	
	// PRIVATE METHODS

	private IEnumerator LoadingPriceCoroutine()
	{
		while (string.IsNullOrEmpty(product.PriceString)) 
		{
			string dots = string.Empty;
			// The dot count follows the fraction of each second: at a fraction of 0.5, 0.5/0.333
			// is 1.5, which rounds up to two dots, so the count cycles from 0 to 3.
			for (int i = 0; i < Mathf.CeilToInt((Time.time % 1) / 0.3333333f); ++i) dots += ".";
			
			priceLabel.text = "Loading price" + dots;
			
			yield return null;
		}
		
		priceLabel.text = product.PriceString;
	}
}
