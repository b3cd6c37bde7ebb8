/*
 * Runs a cutscene conversation on a full panel. BeginDialog hides the HUD, starts the child
 * UIDialog with fresh options and blends the camera to the cutscene settings. When the dialog
 * ends, Hide blends the camera back, restores the HUD as the settings direct and hides the dialog.
 */
using UnityEngine;
using ExeQ;
using InteractionSystem.Actions;
using Transition;

public class UIDialogPanel : UIGamePanel
{
    public bool Finished { get; private set; }

    public ExecutionGraph dialogGraph;
    UIDialog dialog;
    
    CutsceneCameraSettings camSettings;
	
	/// <summary>
	/// A positive autoCompleteTime makes the dialog a Background type that advances by itself.
	/// Otherwise it is Foreground. Full-screen dismissal is always allowed.
	/// </summary>
	public void BeginDialog(CutsceneCameraSettings camSettings, ExecutionGraph graph, float autoCompleteTime = 0)
	{
        Finished = false;

        if (!dialog)
            dialog = GetComponentInChildren<UIDialog>();

        // UIDialog clears OnDialogEnd after firing it, so the callback is set again on every
        // begin.
        dialog.OnDialogEnd = EndDialog;

        UIGamePanelManager.Instance.HideHUD();
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);

        dialogGraph = graph;

        DialogOptions options = new DialogOptions();
        options.autoCompleteTime = autoCompleteTime;

        dialog.SetUp( autoCompleteTime > 0 ? UIDialog.DialogType.Background : UIDialog.DialogType.Foreground, graph, null, null, options, true );
        
        this.camSettings = camSettings;
        ExplorableRoomLogic.instance.playerCamera.BlendToTarget(camSettings, false);
    }

    /// <summary>
    /// The IsHiding guard stops a second call from repeating the camera blend and HUD changes.
    /// </summary>
    public override void Hide()
	{        
		if (IsHiding == true)
		{ return; }

        Finished = true;
        dialogGraph = null;

        if (camSettings != null)
        {
            // The camera blends back using the cutscene's own timing. Without settings it uses -1
            // with an ease-in-out curve.
            ExplorableRoomLogic.instance.playerCamera.BlendToTarget(null, camSettings.TimeToSwitch, camSettings.EasingFunc);
        }
        else
        {
            ExplorableRoomLogic.instance.playerCamera.BlendToTarget(null, -1f, iTween.EaseType.easeInOutSine);
        }

        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);

        // The HUD comes back unless the cutscene settings explicitly say ShowHUDAfter is false.
        if (camSettings == null || ( camSettings != null && camSettings.ShowHUDAfter == true ))
        {
            UIGamePanelManager.Instance.ShowHUD();
            UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);
        }
        else
        {
            UIGamePanelManager.Instance.HideHUD();
        }

        camSettings = null;
        
        if (dialog != null)
            dialog.Hide();

        base.Hide();
	}

    public void EndDialog()
    {
        Hide();
    }
}
