/*
 * Builds store entries for episode packs. The id comes from the episode after the current one, the
 * permissions are what the purchase grants, and the price is looked up in the permission manager's
 * product list when purchasing is enabled. The id is the root, ".ep", a two-digit episode number,
 * and "_ab" for a double pack. For example, a next episode numbered 1 bought as two gives
 * root.ep01_ab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Product
{
	private const string ProductIdRoot = "com.theaetherlight.iap";

	public readonly string Id;
	public readonly string Name; //Only for pretty print. We do not use them at all!
	public readonly string[] Permissions; //the permissions that will be granted to user if purchase is completed

	public string PriceString { get; private set; }
	
	private Product (string id, string[] permissions, string priceString = null)
	{
		Id = id;
		Permissions = permissions;
		
		// An empty price is stored as null, so callers only need to check for one "no price"
		// state.
		if (string.IsNullOrEmpty(priceString))
		{
			PriceString = null;
		}
		else
		{
			PriceString = priceString;
		}
	}

	public static Product ForEpisodePack(EpisodeCode episodeCode, int episodeCount = 1)
	{
		if (Utils.Store == StoreType.None)
		{
			throw new NotSupportedException();
		}

		// The count is limited to single or double packs, so 0 becomes 1 and 5 becomes 2.
		episodeCount = Mathf.Clamp(episodeCount, 1, 2);
		
		string productId = GetProductId(episodeCode, episodeCount);
		
		return new Product(productId, GetProductPermissions(episodeCode), GetProductPrice(productId));
	}
	
	private static string GetProductId (EpisodeCode episodeCode, int episodeCount = 1)
	{
		EpisodeCode purchasedEpisode = episodeCode.GetNextEpisodeCode();
		int purchasedEpisodeNum = purchasedEpisode.ToEpisodeNum();

		string suffix = (episodeCount == 2) ? "_ab" : string.Empty;
		
		return string.Format ("{0}.ep{1}{2}", ProductIdRoot, purchasedEpisodeNum.ToString("D2"), suffix);
	}

	public static string[] GetProductPermissions(EpisodeCode currentEpisode)
	{
		// granting single episode permission
		if (EpisodeCode.EP00.Equals(currentEpisode))
			return new string[] {"EP01_A", "EP01_B"};
		
		// granting double episode permission
		if (EpisodeCode.EP01_A.Equals(currentEpisode))
			throw new NotImplementedException();
		
		if (EpisodeCode.EP01_B.Equals(currentEpisode))
			return new string[] {"EP02_A", "EP02_B"};
		
		if (EpisodeCode.EP02_A.Equals(currentEpisode))
			throw new NotImplementedException();

		// Any other episode grants a single permission for the episode after it.
		return new[] {currentEpisode.GetNextEpisodeCode().ToPermissionCode()};
	}

	// ===== INTERNAL HELPER METHODS ======== //
	private static string GetProductPrice (string productId)
	{
		string result = null;

		if (Singleton<PermissionManager>.Instance.PurchasingEnabled)
		{
			List<Prime31.IAPProduct> IAPProducts = Singleton<PermissionManager>.Instance.Products;
			if (IAPProducts != null)
			{
				// If several products match, the last one wins. The result stays null when nothing
				// matches or purchasing is disabled.
				foreach (Prime31.IAPProduct iAPProduct in IAPProducts)
				{
					if (productId.Equals(iAPProduct.productId))
					{
						result = iAPProduct.price;
					}
				}
			}
		}
		
		return result;
	}

	public static string[] GetAllReleasedInAppProductCodes()
	{
		string[] result = 
		{
			GetProductId(EpisodeCode.EP00, 2),
			GetProductId(EpisodeCode.EP01_B),
		};
		
		return result;
	}
}
