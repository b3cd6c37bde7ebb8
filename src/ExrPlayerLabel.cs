/*
 * Name tag floating above a player avatar. Initialise binds it to a player and that player's
 * network user, and Update keeps it above remote players. The level badge and the mute icon share
 * one slot. Mute state comes from the local user's "mute" variable, and ChangeLevel checks it
 * first, so a muted player's level is never shown. A secondary-action click opens the info panel
 * for networked players.
 */
using UnityEngine;
using Sfs2X.Entities;

public class ExrPlayerLabel : MonoBehaviour
{
	public string playerName = string.Empty;

	public UILabel Name;
	public GameObject LevelGameObject;
	public UILabel LevelText;
	public GameObject MuteSprite;
	
	/// <summary>
	/// Height in world units above the player's origin at which the tag is placed.
	/// </summary>
	[SerializeField]
	private float yOffset = 2f;

	// Private
	private BasePlayer player;
	private bool isMe;

	void Update()
	{
		// The local player's own tag is not repositioned here.
		if(player != null && !isMe)
			UpdatePosition();
	}
	public void Initialise(BasePlayer player, User user)
	{
		playerName = user.Name;
		this.player = player;
		isMe = user.IsItMe;
		Name.text = UIPlayerInfoPanel.GetDisplayableCharacterName(user);
	}

	void UpdatePosition()
	{
		GameObjectUtil.SetNGUITransformFromWorldPointAndAllowOffScreen(transform, player.transform.position + Vector3.up * yOffset);
	}

	public bool CheckMuteStatus()
	{
		LocalPlayer localPlayer = ExplorableRoomLogic.instance.localPlayer;
		
		// A substring test on the stored string: a stored value containing "Sam" marks playerName
		// "Sam" as muted.
		if(localPlayer.user.ContainsVariable("mute") && localPlayer.user.GetVariable("mute").GetStringValue().Contains(playerName))
		{
			MuteSprite.SetActive(true);
			LevelGameObject.SetActive(false);
			return true;
		}
		else
		{
			// When not muted, the badge reappears only if some level text was set earlier; an
			// empty label keeps it hidden.
			if(LevelText.text.Length > 0)
			{
				LevelGameObject.SetActive(true);
			}
			else
			{
				LevelGameObject.SetActive(false);
			}
			MuteSprite.SetActive(false);
		}
		return false;
	}

	public void ChangeLevel(int level)
	{
		if(CheckMuteStatus()) return;
		// Levels of zero or below hide the badge but leave the previous text in place.
		if(level > 0)
		{
			LevelGameObject.SetActive(true);
			LevelText.text = level.ToString();
		}
		else
		{
			LevelGameObject.SetActive(false);
		}
	}

	public void OnClick()
	{
		// Exact type comparison, so subclasses of NetworkedPlayer or LocalPlayer take neither
		// branch.
		System.Type playerType = player.GetType();
		if (InputManager.Instance.HasSecondaryActionOccurred())
		{
			if (playerType == typeof(NetworkedPlayer))
			{
				(player as NetworkedPlayer).CreatePlayerInfoPanel();
			}
			else if(playerType == typeof(LocalPlayer))
			{
				Debug.Log("Local Player, ignoring click");
			}
		}
	}
}
