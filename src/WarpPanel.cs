using UnityEngine;
using Map;
using Transition;

/// <summary>
/// The map's pop-up for one region: its title, description and picture beside the region's
/// travel icon, and a travel button for regions the player can travel to, which leaves the map
/// for the region's room.
/// </summary>
public class WarpPanel : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UISprite image;
	public GameObject travelButton;

	// Where the panel sits relative to the travel icon it is opened from.
	public Vector3 offset = Vector3.zero;

	private Region region;

	public void SendRegionDetails(Region region, Vector3 position)
	{
		this.region = region;
		transform.position = position + offset;

		if (titleLabel != null)
		{
			titleLabel.text = region.title;
		}
		if (descriptionLabel != null)
		{
			descriptionLabel.text = region.description;
		}
		if (image != null)
		{
			image.spriteName = region.imageKey;
		}
		if (travelButton != null)
		{
			travelButton.SetActive(region.istravelable && !string.IsNullOrEmpty(region.warpLocationKey));
		}
	}

	public void OnTravelButtonPress()
	{
		if (region == null || !region.istravelable || string.IsNullOrEmpty(region.warpLocationKey))
		{
			return;
		}

		ExplorableRoomTransitionData data = GameCore.Instance.GetExplorableRoomTransitionData(region.warpLocationKey, region.spawnPoint);
		Close();
		UIGamePanelManager.Instance.Hide<UIMapPanel>();
		UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
		TransitionManager.GoToExplorableRoom(data);
	}

	public void OnCloseButtonPress()
	{
		Close();
	}

	private void Close()
	{
		region = null;
		gameObject.SetActive(false);
	}
}
