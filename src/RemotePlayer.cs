using UnityEngine;

public class RemotePlayer : NetworkedPlayer 
{

	public override void CreatePlayerInfoPanel()
	{
		//We clicked someone, spawn their panel
		Debug.Log("Click event on remote player");

		const bool future = false;

		// Only one player info panel is shown at a time.
		if (UIGamePanelManager.Instance.IsPanelShowing<UIPlayerInfoPanel>())
		{
			Debug.Log("Panel already spawned");
			return;
		}
		//Build the panel
		UIPlayerInfoPanel panel = UIGamePanelManager.Instance.Show<UIPlayerInfoPanel> (future);
		
		//Where is it you just clicked touches?
		//Problem with this is that it is reporting -1 when we tap the screen on the iPad
		//We have to match this position with Touches[0] but that iss the whole intent behind TouchManager, argh
		Vector3 hudPos = UICamera.lastTouchPosition;
		
		//Shouldnt the view world point just be the mouse position who cares about touches?.... Probably!
		Camera hudCam = NGUITools.FindCameraForLayer (panel.gameObject.layer);
		Vector3 worldPoint = hudCam.ScreenToWorldPoint (hudPos);
		
		//If we simply changed this with NGUI tools we wouldnt have to do this math
		Vector3 localPoint = panel.transform.parent.worldToLocalMatrix.MultiplyPoint3x4 (worldPoint);
		localPoint.z = 0f;
		panel.transform.localPosition = localPoint;

		//Statusify the player
		panel.ClickEvent (user, this);
	}

	public void CheckMuteStatus()
	{
		playerLabel.CheckMuteStatus();
	}
}
