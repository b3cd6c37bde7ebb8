using UnityEngine;

using System;

using ExeQ;
using InteractionSystem.Actions;
using Requests;

// Banter (as in talking) Panel - no banter (as in teasing) is actually used in this project
/// <summary>
/// Displays a banter dialog to the user.
/// </summary>
public class UIBanterPanel : UIGamePanel
{
	/// <summary>
	/// Creation is raised from Awake, ShowingDialog from BeginDialog and HidingDialog from
	/// EndDialog.
	/// </summary>
	public enum BanterState {
		Creation = 0,
		ShowingDialog,
		HidingDialog
	} 
	
	public delegate void ViewUpdateHandler( BanterState state );
	/// <summary>
	/// The empty default handler lets the event be raised without a null check.
	/// </summary>
	public event ViewUpdateHandler onBanterChange = state => { };

	public ExecutionGraph dialogGraph; // The graph that is currently being shown
	public UIDialog.DialogType DialogType { get; private set; }
	public UIDialog dialogUI = null;
	private bool transactionOpen = false;

	public bool belongsToSelf;
	
	private AnimatedAlpha animatedAlpha = null;
	
	void Awake()
	{
		dialogUI = GetComponentInChildren<UIDialog>();
		dialogUI.OnDialogEnd = EndDialog;
		// With OnGiveItem null, a give-item node makes UIDialog show the item-get panel itself.
		dialogUI.OnGiveItem = null;	// should filter out in UIDialog, but do it here for now
		animatedAlpha = GetComponentInChildren<AnimatedAlpha>();
		
		onBanterChange( BanterState.Creation );
	}
	
	void Update()
	{
		// Only background banter is faded. It is rechecked every frame, so it reappears as soon as
		// no modal is up and the HUD is back in Full or Battle mode.
		if( DialogType == UIDialog.DialogType.Background )
		{
			if( animatedAlpha != null )
			{
				// turn off background dialog if we open a modal (on top of the HUD) and bring it back when the menu closes
				if( UIGamePanelManager.Instance.IsModalShowing() ||
						( UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.Explorable && 
							UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.Battle ) )
				{
					animatedAlpha.alpha = 0;
				}
				else
				{
					animatedAlpha.alpha = 1;
				}
			}
		}	
	}

	public void BeginDialog( ExecutionGraph graph, Transform actor, VisualAvatar avatar, UIDialog.DialogType dialogType, DialogOptions options = null )
	{
		onBanterChange( BanterState.ShowingDialog );
		// Start a transaction to suppress erroneous disconnection panels.
		if (dialogType == UIDialog.DialogType.Foreground)
		{
			// Only foreground dialogs open a transaction. Hide ends it under the same "FGBanter"
			// name.
			Singleton<RequestManager>.Instance.UserTransactionStack.Start(Singleton<GameCore>.Instance.SmartFox, "FGBanter", null);
			transactionOpen = true;
		}

		DialogType = dialogType;
		dialogGraph = graph;
		dialogUI.SetUp(dialogType, graph, actor, avatar, options, false);
		if (options != null && options.originator == DialogOptions.Originator.player)
		{
			belongsToSelf = true;
		}
	}

	public void EndDialog()
	{
		onBanterChange( BanterState.HidingDialog );
		Hide();
	}

	public override void Hide()
	{
		// EndDialog and outside callers can both reach Hide, so a second call while hiding is
		// ignored.
		if (IsHiding == true)
		{ return; }

		try
		{
			dialogUI.Hide();
			dialogGraph = null;
			base.Hide();
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);
		}
		finally
		{
			// Runs in finally so the transaction is ended even when hiding throws.
			if (transactionOpen)
			{
				Singleton<RequestManager>.Instance.UserTransactionStack.End("FGBanter");
			}
		}
	}
}
