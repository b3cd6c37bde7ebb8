using UnityEngine;

/// <summary>
/// Shown when the battle is lost; closing it lets the battle leave the room.
/// </summary>
public class UIBattleLosePanel : UIGamePanel
{
	public void OnCloseButtonPress()
	{
		Hide();
	}
}
