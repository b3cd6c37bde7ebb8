using Battle;
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Transition;

/**
 * Controller for the chat panel
 */
public class UIChatPanel : UIGamePanel
{
	public UIInput chatInput;
	public DrawWorldToGUI snap;
	private LocalPlayer player;
	private bool closing = false;

	private void Start()
	{
		chatInput.isSelected = true;
	
		UIAnimation = GetComponentInChildren<Animation>();

		// In explore scenes the panel follows the local player. In battle the battle player's
		// transform wins because it is applied last.
		if (ExplorableRoomLogic.instance != null && ExplorableRoomLogic.instance.localPlayer != null)
		{
			player = ExplorableRoomLogic.instance.localPlayer;

			snap.WorldTarget = player.transform;
			snap.SetNGUITransfromFromWorldPoint();
		}

		if (BattleRoomLogic.IsCreated)
		{
			var battlePlayer = BattleRoomLogic.Instance.GetPlayerTransform();

			if (battlePlayer != null)
			{
				snap.WorldTarget = battlePlayer;
				snap.SetNGUITransfromFromWorldPoint();
			}
		}
	}

	private void Update()
	{
		// Do not update our state like this once we are closing, it may
		// reopen the chat window after a message is sent.
		if (closing) return;

		// Pathfinding movement closes chat, but only when nothing has been typed.
		if (player != null && player.IsPathFinding && chatInput.value.Trim() == string.Empty)
		{
			Hide();
		}

		if (BattleRoomLogic.IsCreated && !BattleRoomLogic.Instance.CanOpenChat())
		{
			Hide();
		}

		// Keys are polled every frame, and Return submits on key up.
		if (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return))
		{
			chatInput.Submit();
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			chatInput.value = string.Empty;
			Hide();
		}
	}

	private void OnSubmit()
	{
		// Whitespace-only input and input during a scene transition are not sent, but the panel
		// hides in every case. The message is trimmed before sending.
		if (chatInput.value.Trim() != string.Empty && !TransitionManager.IsTransitioning)
		{
			string message = chatInput.value.Trim();
			
			SFSObject parameters = new SFSObject();
			parameters.PutUtfString("MESSAGE", message);
			
			GameCore.Instance.SmartFox.Send(new ExtensionRequest("CHAT_MESSAGE", parameters));
			
			// Logging
			Plist context = new Plist ();
			context.Add ("message", message);
			Log.TrackEvent ("Chat", context);
		}
		
		Hide();
	}

	private void OnInputChange()
	{

	}

	private void OnDestroy()
	{
		// This will be destroyed after we have presumably moved to a new
		// scene, which will make GameCore fail.
		if (closing) return;

		if (!GameCore.IsCreated)
		{
			// The game core was probably destroyed while this object was about to be
			return;
		}
		UpdateIsChattingStatus(false);
	}

	public override void Show()
	{
		base.Show();

		// Handlers are added on Show and removed on Hide, so submit is handled only while the
		// panel is shown.
		EventDelegate.Add(chatInput.onChange, new EventDelegate.Callback(OnInputChange));
		EventDelegate.Add(chatInput.onSubmit, new EventDelegate.Callback(OnSubmit));

		UpdateIsChattingStatus(true);
	}

	public override void Hide()
	{
		// Set first so Update and OnDestroy stop acting once closing has begun.
		closing = true;

		base.Hide();

		EventDelegate.Remove(chatInput.onChange, new EventDelegate.Callback(OnInputChange));
		EventDelegate.Remove(chatInput.onSubmit, new EventDelegate.Callback(OnSubmit));

		// Clears the server-side chatting flag. OnDestroy skips its own update once closing is
		// set.
		UpdateIsChattingStatus(false);
	}

	/**
	 * Try to show the chat panel
	 * 
	 * @return  Panel instance, or null on failure.
	 */
	public static UIChatPanel TryOpenChat(bool usingReturnKey)
	{
		UIChatPanel result = null;
		bool canOpenChat = false;

		// Chat can open only in the explore and battle HUD modes; in any other mode null is
		// returned.
		if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable)
		{
			LocalPlayer localPlayer = ExplorableRoomLogic.instance.localPlayer;

			canOpenChat = !localPlayer.IsLocked && !localPlayer.IsPathFinding;
		}
		else if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Battle)
		{
			canOpenChat = BattleRoomLogic.IsCreated && BattleRoomLogic.Instance.CanOpenChat();
		}
		
		// A panel opens only when no modal is showing and permission allows. Without permission a
		// notification is shown instead and null is returned.
		if (GameCore.Instance.ChatEnabled && canOpenChat)
		{
			// No panels are showing, we can open chat
			if (!UIGamePanelManager.Instance.IsModalShowing())
			{							
				if (PermissionManager.Instance.CanChat())
				{
					// Hide any existing overlay panels that may be showing
					UIBanterPanel[] panels = UIGamePanelManager.Instance.GetComponentsInChildren<UIBanterPanel>();
					if (panels != null)
					{							
						// Only the first banter panel that belongs to the local player is hidden.
						for (int i = 0; i < panels.Length; i++)
						{
							if (panels[i].belongsToSelf)
							{
								panels[i].Hide ();
								break;
							}
						}
					}
					result = UIGamePanelManager.Instance.Show<UIChatPanel>(false);
				}
				else
				{						
					UIGamePanelManager.Instance.Show<GenericNotificationPanel> (true).
						Populate (AetherlightMessage.NoChatAccess, null);
				}
			}
			else if (UIGamePanelManager.Instance.IsPanelShowing<GenericNotificationPanel>() ||
					 (UIGamePanelManager.Instance.IsPanelShowing<UIChatInput>() && !usingReturnKey))
			{
				// There is a modal showing and was opened by something other than the chat window
				// So, we close it.
				UIGamePanelManager.Instance.HideModal();
			}
		}

		return result;
	}

	/**
	 * Update the player's server-side flag for chatting
	 * @param   isChatting   True if chatting
	 */
	private static void UpdateIsChattingStatus(bool isChatting)
	{
		// Stored as the boolean SmartFox user variable "chatting".
		GameCore.Instance.SendUserVariableUpdate("chatting", isChatting, VariableType.BOOL);
	}
}
