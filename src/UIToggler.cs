/*
 * Keyboard shortcuts, checked every frame, for showing or hiding the HUD, aether meter and RP bar,
 * filling the aether meter, and toggling configured panels through the panel manager. Nothing
 * happens when no manager is assigned.
 */
using UnityEngine;
using System;

public class UIToggler : MonoBehaviour {

	/**Very lazy functionality for testing UI faster**/
	[SerializeField]
	private UIGamePanelManager manager;

	[SerializeField]
	UIPanelToggle[] panelsToToggle;
	
	[SerializeField]
	KeyCode hudToggleKey = KeyCode.H;

	[SerializeField]
	KeyCode aethermeterToggleKey = KeyCode.A;

    [SerializeField]
    KeyCode aethermeterFillKey = KeyCode.F;

    [SerializeField]
    int amountAetherToFill = 100;
    
    [SerializeField]
	KeyCode rpBarToggleKey = KeyCode.B;

    [SerializeField]
    KeyCode pauseEditorKey = KeyCode.P;


	void Update(){
    
		if (!manager) {
			return;
		}

		if (Input.GetKeyDown (hudToggleKey)) {
			if (manager.TheHUD && manager.TheHUD.IsShowing) {
				manager.HideHUD ();
			} else {
				manager.ShowHUD ();
			}
		}

		if (Input.GetKeyDown (aethermeterToggleKey)) {
			// The aether element lives inside the HUD, so the HUD is shown first.
			if (!manager.TheHUD.UIAetherMeter.isShowing){
				//Make sure the HUD. is showing
				if(!manager.TheHUD.IsShowing){
					manager.ShowHUD();
				}
			manager.TheHUD.DebugShowElement(HUDElement.Aether);
			} else {
			manager.TheHUD.HideElement(HUDElement.Aether);
			}
		}
        
        if (Input.GetKeyDown (aethermeterFillKey)) {
            manager.TheHUD.UIAetherMeter.DebugSetAether(amountAetherToFill);
        }        
        
        
		//Debug code because fuuuque
		if (Input.GetKeyDown (rpBarToggleKey)) {
			if (!manager.TheHUD.UIRPBar.isShowing){
				manager.TheHUD.DebugShowElement(HUDElement.RP);
			} else {
				manager.TheHUD.HideElement(HUDElement.RP);
			}
		}

		// Every entry whose key went down this frame toggles its panel, so entries sharing a key
		// all toggle together.
		foreach (UIPanelToggle uiPanelToggle in panelsToToggle) {
			if (!Input.GetKeyDown (uiPanelToggle.Key)) {
				continue;
			}

			manager.Toggle (uiPanelToggle.Type.ToType(), false);
		}
	}

	/// <summary>
	/// One key-to-panel-type binding; Panel is left out of serialization.
	/// </summary>
	[Serializable]
	class UIPanelToggle {
		public PanelType Type;
		public KeyCode Key;

		[NonSerialized]
		public UIGamePanel Panel;
	}
}
