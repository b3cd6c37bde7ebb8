using UnityEngine;
//Use:
//--Apply to a Button
//--Hides the panel consisting of this button composite.
//Requires:
//--UIGamePanel in this gameObject, or in a parent.
//--UIInputTrigger on this gameobject
public class HideThisPanel : MonoBehaviour 
{	
	public bool SetHUDToExplorable = false;

	void OnClick()
	{
		HidePanel();
	}

	public void HidePanel()
	{
		// Checks this object first, then the nearest parent panel; if no panel is found, only the
		// HUD switch runs.
		UIGamePanel panel = GetComponent<UIGamePanel>();
		if(!panel)
			panel = NGUITools.FindInParents<UIGamePanel>(gameObject);

		if(panel)
			panel.Hide();

		if(SetHUDToExplorable)
			UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
	}
}
