using Item;
using UnityEngine;

/// <summary>
/// A cog of master crafting that fills itself: it shows the ingredient it brings and plays its
/// tween as it rolls in.
/// </summary>
public class MasterCraftingAutomaticCog : MonoBehaviour
{
	public UIUserItem itemIcon;
	public UITweener tween;

	public void BuildCog(UserItem item)
	{
		if (itemIcon)
		{
			itemIcon.SetItem(item);
		}
	}

	public void SetTweenActive()
	{
		if (tween)
		{
			tween.ResetToBeginning();
			tween.PlayForward();
		}
	}
}
