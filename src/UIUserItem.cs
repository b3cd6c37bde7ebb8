using System.Collections;
using UnityEngine;
using Bundles;
using Item;
using Requests;

/// <summary>
/// Shows one user item: its icon (or popup image) loaded from the item's bundle, and its count
/// when there is more than one. A null item or an item without a definition clears the slot.
/// </summary>
public class UIUserItem : MonoBehaviour
{
	public UITexture icon;
	public UILabel countLabel;
	public GameObject countFrame;

	// Shown in the icon while the bundle loads, when SetItem asks for it (a Resources path).
	public string loadingImage = string.Empty;

	private bool lastUsePopupImage;
	private bool lastShowLoadingImage;
	private RequestType lastRequestType = RequestType.UITextureBundleCritical;

	// Each SetItem bumps this, so a load that finishes after a newer SetItem is dropped.
	private int loadVersion;

	public UserItem UserItem { get; private set; }

	public void SetItem(UserItem item)
	{
		SetItem(item, false, false, RequestType.UITextureBundleCritical);
	}

	/// <summary>
	/// usePopupImage loads the item's large popup image instead of its icon. The request type sets
	/// the priority of the bundle download.
	/// </summary>
	public void SetItem(UserItem item, bool usePopupImage, bool showLoadingImage, RequestType requestType)
	{
		UserItem = item;
		lastUsePopupImage = usePopupImage;
		lastShowLoadingImage = showLoadingImage;
		lastRequestType = requestType;
		loadVersion++;

		UpdateCount();

		if (icon == null)
		{
			return;
		}

		if (item == null || item.defn == null)
		{
			icon.mainTexture = null;
			return;
		}

		if (showLoadingImage && !string.IsNullOrEmpty(loadingImage))
		{
			icon.mainTexture = Resources.Load<Texture2D>(loadingImage);
		}
		else
		{
			icon.mainTexture = null;
		}

		BundleKey key;
		if (usePopupImage)
		{
			key = ItemDefn.CreatePopupBundleKey(item.ItemKey);
		}
		else
		{
			GameCore core = Singleton<GameCore>.instance;
			AvatarConfig avatar = core != null ? core.PlayerAvatarConfig : null;
			key = ItemDefn.CreateIconBundleKey(item.ItemKey, item.defn.IsGendered, avatar != null ? avatar.gender : null);
		}

		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(LoadIcon(key, loadVersion, requestType));
		}
	}

	public void SetItemFromItemDefn(ItemDefn defn, bool usePopupImage, bool showLoadingImage, RequestType requestType)
	{
		SetItem(defn != null ? new UserItem(defn) : null, usePopupImage, showLoadingImage, requestType);
	}

	/// <summary>
	/// Loads the current item again, e.g. after its count changed.
	/// </summary>
	public void ReloadItem()
	{
		SetItem(UserItem, lastUsePopupImage, lastShowLoadingImage, lastRequestType);
	}

	public void HideIcon()
	{
		if (icon != null)
		{
			icon.enabled = false;
		}
	}

	public void ShowIcon()
	{
		if (icon != null)
		{
			icon.enabled = true;
		}
	}

	private void UpdateCount()
	{
		bool show = UserItem != null && UserItem.Count > 1;
		if (countLabel != null)
		{
			countLabel.text = show ? UserItem.Count.ToString() : string.Empty;
			countLabel.gameObject.SetActive(show);
		}
		if (countFrame != null)
		{
			countFrame.SetActive(show);
		}
	}

	private IEnumerator LoadIcon(BundleKey key, int version, RequestType requestType)
	{
		yield return StartCoroutine(BundleManager.Instance.DownloadAndDo<Texture2D>(key, delegate(Texture2D texture)
		{
			// A newer SetItem, or a destroyed icon, wins over this load.
			if (version != loadVersion || icon == null || texture == null)
			{
				return;
			}
			icon.mainTexture = texture;
		}, requestType, true));
	}
}
