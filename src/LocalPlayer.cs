using UnityEngine;
using System.Collections;
using System;
using Item;
using InteractionSystem;
using InteractionSystem.Triggers;
using InteractionSystem.Conditions;

/// <summary>
/// Drives the local avatar from pointer input. It pathfinds to clicked points, interacts with the
/// clicked prop on arrival, and mirrors the target position and level to the server as user
/// variables.
/// </summary>
public class LocalPlayer : NetworkedPlayer
{
	public LayerMask layerMask;
	public LayerMask remotePlayerMask;
	public LayerMask playerLayer;

	bool mouseDrop = false;
	bool mouseWasHold = false;
	Vector3 mousePos = Vector3.zero;
	UserItem cachedItem = null;
	bool menuShowing = false;
	float lastPathFindSent = 0.0f;
	float distTravelledSinceLastTrack = 0;
	private bool isDown = false;
	private RaycastHit _touchHoldRemotePlayerHitObj;

    /// <summary>
    /// Counts nested Lock calls. The player is locked while this is above zero, so each Lock needs
    /// its own Unlock, or a ForceUnlock.
    /// </summary>
    protected int locklevel = 0;

	//Timing logic
	float lastPressTime = -99.0f;
	/// <summary>
	/// All timings below are in seconds. The -99 starting values make the first click and pathfind
	/// pass their rate checks at once.
	/// </summary>
	float lastClickTime = -99.0f;
	float clickRate = 0.1f;
	float frequentHoldRate = 0.1f;
	/// <summary>
	/// Hold movement re-pathfinds after holdRate. After the shorter frequentHoldRate it
	/// re-pathfinds only on a height change ahead or a pointer angle change.
	/// </summary>
	float holdRate = 0.2f;
	/// <summary>
	/// A press must last longer than dragRate before holding counts as a drag while a path is still
	/// running.
	/// </summary>
	float dragRate = 0.4f;
	float lastAttemptedPathfind = -99.0f;
	/// <summary>
	/// While dragging, the server gets at most one target update per second. Release always sends
	/// the last one.
	/// </summary>
	float sendPathFindOnHoldRate = 1.0f;	//We will daisychain path findings onto the server

	protected Prop targetProp= null;

	public GameObject WalkParticle;

	protected override void Start()
	{
		//Set up remote player variables
		user = Singleton<GameCore>.Instance.LocalUser;
		
		base.Start();

		//Save our current config
		Singleton<GameCore>.Instance.PlayerAvatarConfig = AvatarConfig.ParseConfig(avatar.avatarConfig);
		// Pushes the starting level to the server and the label. Later changes arrive through
		// LevelUpEvent.
		SendPlayerLevelUpdate(StatsManager.Instance.CurrentLevel);
	}

    public UIBanterPanel PropDialog { get; set; }

	void OnEnable()
	{
		StatsManager.Instance.LevelUpEvent.Subscribe(SendPlayerLevelUpdate);
	}

	void OnDisable()
	{
		// Only unsubscribes while the manager still exists, so a disable during teardown does not
		// reach for Instance.
		if (StatsManager.Exists)
		{
			StatsManager.Instance.LevelUpEvent.Unsubscribe(SendPlayerLevelUpdate);
		}
	}

	void SendPlayerLevelUpdate(int level)
	{
		Singleton<GameCore>.Instance.SendUserVariableUpdate("level", level, Sfs2X.Entities.Variables.VariableType.INT);
		ChangeLevel((level));
	}

	/// <summary>
	/// Flags a drop only for an item dragged out of the inventory. An item selected by click goes
	/// through FakeItemClick instead. HandleInput consumes the flag on the next Update.
	/// </summary>
	void OnDrop(GameObject go)
	{
		if (!InventoryPanelTouchManager.Instance.IsItemSelected)
		{
			return;
		}

		//We can drop an item onto the game
		if (InventoryPanelTouchManager.Instance.SelectedByClick)
		{
			return;
		}

		mouseDrop = true;
	}

	void OnPress(bool down)
	{
		//For our hold logic
		
		isDown = down;

		// On touch there is no right button, so a press over a remote player is routed as a right
		// press to open its info panel.
		if (Utils.IsTouch)
		{
			if (down ? HasSelectedRemotePlayer(out _touchHoldRemotePlayerHitObj) : rightMouseHold)
			{
				this.RightMousePressed(down);
			}
			else
			{
				this.LeftMousePressed(down);
			}
		}
		else
		{
			// In NGUI, -1 is the left mouse button and -2 the right. 0 is the first touch.
			switch (UICamera.currentTouchID)
			{
			case -1:
			case 0:
				this.LeftMousePressed(down);
				break;
			case -2:
				this.RightMousePressed(down);
				break;
			}
		}
	}

	private void LeftMousePressed(bool down)
	{
		if (down)
		{
			// True only for the first down of a hold, so a repeated down without an up does not
			// fire another click.
			leftMouseDown = !leftMouseHold;
			leftMouseHold = true;
			lastPressTime = Time.time;
		}
		else
		{
			leftMouseHold = false;
			leftMouseDown = false;
		}
	}

	private void RightMousePressed(bool down)
	{
		if (down)
		{
			rightMouseDown = !rightMouseHold;
			rightMouseHold = true;
			lastPressTime = Time.time;
		}
		else
		{
			rightMouseDown = false;
			rightMouseHold = false;
		}
	}

	/// <summary>
	/// Sets the down flag without hold, so the next HandleInput takes the item branch of
	/// HandleOnLeftMousePressed instead of hold movement.
	/// </summary>
	public void FakeItemClick()
	{
		if (!InventoryPanelTouchManager.Instance.IsItemSelected)
		{
			return;
		}

		//Just do the mouseDown logic (cheating)
		leftMouseDown = true;
		leftMouseHold = false;
	}

	/// <summary>
	/// Returns whether the drop was accepted. The flag is acted on and cleared in the next Update.
	/// </summary>
	public bool FakeDrop()
	{
		OnDrop(null);
		return mouseDrop;
	}

	protected override void Update()
	{
		base.Update();

		HandleInput();
	}

    // This is a public interface to check whether the player
    // is locked, it perhaps is better to handle this in some
    // other component.
    public bool IsLocked => locklevel > 0;

    // Used by the framework to lock the player when
    // switching to a menu, cutscene, etc.
    public void Lock()
    {
        locklevel++;
        Debug.LogWarning("[LOCAL_PLAYER] - Player Lock [" + locklevel + "]");
    }

    // Unlock the player if there are no reasons left to
    // keep the player locked
    public void Unlock()
    {
        locklevel--;
        // Clamped so surplus Unlock calls cannot drive the count negative and leave later Lock
        // calls without effect.
        locklevel = Mathf.Max(0, locklevel);

        // Reset target variable
        targetPosition = position;
        targetRotation = transform.rotation.eulerAngles;
        path.Clear();

		Debug.LogWarning("[LOCAL_PLAYER] - Player Unlock [" + locklevel + "]");
    }

    public void ForceUnlock()
    {
        // Discards every outstanding lock at once. Owners calling Unlock afterwards do no harm
        // because of the clamp.
        locklevel = 0;

        // Reset target variable
        targetPosition = position;
        targetRotation = transform.rotation.eulerAngles;
        path.Clear();
        Debug.LogWarning("[LOCAL_PLAYER] - Player Force Unlock [" + locklevel + "]");
    }

    [Obsolete("This method has been deprecated, please use Lock and Unlock instead")]
    public void DelayLock(bool isLocked, float delay = 0.15f)
    {
        // Applies one Lock or one Unlock after delay seconds.
        StartCoroutine(DelayLockCoroutine(isLocked, delay));
    }

    [Obsolete("This method has been deprecated, please use Lock and Unlock instead")]
    System.Collections.IEnumerator DelayLockCoroutine(bool isLocked, float delay = 0.15f)
    {
        yield return new WaitForSeconds(delay);

        Debug.LogError("[LOCAL_PLAYER] - Delay Lock Coroutine [" + locklevel + "]");

        if (isLocked)
        {
            Lock();
        }
        else
        {
            Unlock();
        }
    }

    /// <summary>
    /// Priority order is drop, then fresh left press (unless a secondary action happened), then
    /// right press, then hold handling. The one-shot flags are cleared at the end so each fires
    /// once.
    /// </summary>
    void HandleInput()
	{
		bool isSecondaryAction = isDown && InputManager.Instance.HasSecondaryActionOccurred();

		if (mouseDrop)
		{
			if (InventoryPanelTouchManager.Instance.IsItemSelected)
			{
				cachedItem = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
				InventoryPanelTouchManager.Instance.Deselect();
			}
			else
			{
				cachedItem = null;
			}

			// The drop is prop-only: dropping on a prop walks there, dropping on the avatar itself
			// uses the item, anything else does nothing.
			AttemptPathFind(true, true);
			mousePos = Input.mousePosition;
		}
		else if (leftMouseDown && !isSecondaryAction)
		{
			HandleOnLeftMousePressed();
		}
		else if (rightMouseDown)
		{
			if (Utils.IsTouch)
			{
				ShowPlayerInfoPanel(ref _touchHoldRemotePlayerHitObj);
			}
			else
			{
				HandleOnRightMousePressed();
			}
		}
		else
		{
			OnHandleMouseHeld();
		}

		mouseDrop = false;

		leftMouseDown = false;
		// On touch rightMouseDown is cleared only on release, so the info panel branch repeats
		// each frame while the press lasts. RemotePlayer returns early while its panel is showing.
		if (!Utils.IsTouch)
		{
			rightMouseDown = false;
		}
	}

	protected override void OnMove(Vector3 prev, Vector3 curr)
	{
		// Reports one WalkDistance activity per whole unit walked and carries the rest over. For
		// example, steps of 0.6 and 0.7 report once and keep 0.3. A 2.5 step reports once and
		// keeps 1.5 for later calls.
		distTravelledSinceLastTrack += Vector3.Distance(prev, curr);

		//Dump out offline positional data
		if (distTravelledSinceLastTrack >= 1.0f)
		{
			Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.WalkDistance);
			distTravelledSinceLastTrack -= 1.0f;
		}
	}

	void HandleOnLeftMousePressed()
	{
		//If we have clicked an InventoryItem, drop item
		if (InventoryPanelTouchManager.Instance.IsItemSelected)
		{
			cachedItem = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
			InventoryPanelTouchManager.Instance.Deselect();
			AttemptPathFind(true, true);
			return;
		}

		//Animate to position before we go into the prop interaction
		if (Time.time - lastClickTime > clickRate)
		{
			cachedItem = null;
			AttemptPathFind(true);	//Look for props with a click
			lastClickTime = Time.time;
			mousePos = Input.mousePosition;
			return;
		}		
	}

	bool HasSelectedRemotePlayer(out RaycastHit hitObject)
	{
		var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		return Physics.Raycast(ray, out hitObject, 100f, remotePlayerMask);
	}

	void HandleOnRightMousePressed()
	{
		RaycastHit hitObject;

		if (this.HasSelectedRemotePlayer(out hitObject))
		{
			ShowPlayerInfoPanel(ref hitObject);
		}
	}

	private void ShowPlayerInfoPanel(ref RaycastHit hitObject)
	{
		//Ignore the local player
		RemotePlayer remotePlayer = hitObject.transform.gameObject.GetComponent<RemotePlayer>();

		if(remotePlayer)
		{
			remotePlayer.CreatePlayerInfoPanel();
			return;
		}
	}

	/// <summary>
	/// Angle in degrees between the pointer's direction from the screen centre now and at the last
	/// pathfind. Moving from right of centre to straight above gives 90.
	/// </summary>
	float CalculateDragRotationDelta()
	{
		Vector3 screenCenter = new Vector2(Screen.width, Screen.height) * 0.5f;

		return Vector3.Angle(mousePos - screenCenter, Input.mousePosition - screenCenter);
	}

	/// <summary>
	/// Pushes a pointer inside 12% of screen width from the centre out to that radius, keeping its
	/// direction. On a 1000 px wide screen, 50 px right of centre becomes 120 px. A pointer exactly
	/// at the centre stays there, because normalizing zero gives zero.
	/// </summary>
	static Vector2 GetMousePositionNotNearCenter()
	{
		//We need the center to be fixed
		float fixedRadius = 0.12f * Screen.width;
		Vector3 screenCenter = new Vector2(Screen.width, Screen.height) * 0.5f;
		Vector3 mousePos = Input.mousePosition;
		if(Vector3.Distance(mousePos, screenCenter) < fixedRadius)
		{
			mousePos = screenCenter + (mousePos - screenCenter).normalized * fixedRadius;
		}

		return mousePos;
	}

	void OnHandleMouseHeld()
	{
		//Handle Click and drag character movement
		if(leftMouseHold)
		{
			//Check if holding long enough to start a drag or not
			if (Time.time - lastPressTime > dragRate || !IsPathFinding)
			{

				//We need to check a handful of things
				bool doPathFind = (Time.time - lastClickTime) > holdRate;

				//Is the mouse still moved by a certain amount from where we last pathfound it (stationary mouse)
				if( (Time.time - lastClickTime) > frequentHoldRate)
				{
					//Check away from the wall
					RaycastHit hitOut;
					//Check away from the wall
					if(!doPathFind && holdMoveDirection != Vector3.zero && ExplorableRoomLogic.instance.RayCastNavmesh(new Ray(position + holdMoveDirection, Vector3.down), 1, position, out hitOut, false))
					{
						//Ignore same height difference
						doPathFind = Mathf.Abs((position.y) - hitOut.point.y) > 0.25f;
					}

					if(!doPathFind)
					{
						// Otherwise re-pathfind when the pointer has swung more than 4 degrees
						// around the screen centre.
						doPathFind = CalculateDragRotationDelta() > 4;
					}
				}

				//If its been some time since we last path find and also its time to check a new direction
				if(doPathFind)
				{
					AttemptPathFind(false, false, true);
					lastClickTime = Time.time;
					mousePos = Input.mousePosition;

					//We daisychain pathfinds
					if(Time.time - lastPathFindSent > sendPathFindOnHoldRate)
					{
						SendPathFind();
						lastPathFindSent = Time.time;
					}
				}
			}
			mouseWasHold = true;
		}
		else if (mouseWasHold)
		{
			mouseWasHold = false;
			// Release always syncs the final target. Only a press longer than dragRate gets one
			// more plain walk pathfind.
			SendPathFind();

			//We have needed to move at least a little bit to trigger this path find I guess
			if (Time.time - lastPressTime > dragRate)
			{
				AttemptPathFind(false);
			}
		}

		// Cleared every frame, so a direction only counts for the frame it was set in.
		holdMoveDirection = Vector3.zero;
	}

	/// <summary>
	/// interact tries a prop hit, then the avatar itself with a cached item. propOnly stops there.
	/// hold aims with the pushed-out pointer. Nothing happens while locked, without a main camera,
	/// or within clickRate of the last attempt.
	/// </summary>
	void AttemptPathFind(bool interact, bool propOnly = false, bool hold = false)
	{
		if (Camera.main == null)
		{
			Debug.LogError("Main cammera missing when trying to path find");
			return;
		}

		if (IsLocked)
		{
			return;
		}

		//Limit pathfinds to 0.1 seconds apart
		//It is possible to click really fast and this causes a pathfind to occur while we are already pathfinding
		if (Time.time - lastAttemptedPathfind < clickRate)
		{
			return;
		}

		lastAttemptedPathfind = Time.time;

		if(PropDialog != null)
		{
			PropDialog.Hide();
		}

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		// Moving the origin 5 units along the ray skips colliders closer than that to the camera.
		ray.origin = ray.GetPoint(5.0f);

		// Cleared so a plain walk never triggers an interaction with an earlier prop on arrival.
		targetProp = null;

		//Look for props within the raycast that should be interacted with
		RaycastHit hitOut;
		if( interact && Physics.Raycast(ray, out hitOut, 100.0f, layerMask))
		{
			//We clicked something, interact with it
			//Check if its a prop or not
			targetProp = NGUITools.FindInParents<Prop>(hitOut.collider.transform);
			if (targetProp)
			{
				//We want to move to the specified location for prop interactivity (customInteractionPoint)
				Vector3 target;
				Vector3 rotation;
				if(targetProp.customInteractionPoint && targetProp.customInteractionPoint.gameObject.activeInHierarchy)
				{
					//Generate a rotation
					target = targetProp.customInteractionPoint.position;
					rotation = targetProp.customInteractionPoint.rotation.eulerAngles;
				}
				else
				{
					//Match the prop's rotation on the oppsite angle (basically look at the prop when you are interacting with it)
					target = targetProp.transform.position + targetProp.transform.forward;
					rotation = Quaternion.LookRotation(-targetProp.transform.forward).eulerAngles;
				}
				PathFind (target, rotation, true, ray, OnLocalPlayerPathfindCalcComplete);

				//Show where we clicked
				Debug.DrawRay(hitOut.point, Vector3.up, Color.blue, 5.0f);
				Debug.DrawRay(targetProp.transform.position, Vector3.up, Color.cyan, 5.0f);
				return;
			}
		}

		//Check if we clicked on self with an active item
		if(cachedItem != null && interact && Physics.Raycast(ray, out hitOut, 100.0f, playerLayer))
		{
			//Use
			if(hitOut.collider.gameObject == gameObject)
			{
				UseItemOnSelf();
				return;
			}
		}

		//Do item/locked check first so we dont use clicks when we are locked
		if(propOnly)
		{
			return;
		}

		//Check if this is a mouse hold before
		//If we are on holdclick, we should map around the screen here and intersect the floor
		//that way the mouse can be pushed outwards and still generate a path without introducing a large error
		if(hold)
		{
			ray = Camera.main.ScreenPointToRay(GetMousePositionNotNearCenter());
			ray.origin = ray.GetPoint(5.0f);
		}

		if(ExplorableRoomLogic.instance.RayCastNavmesh(ray, 100.0f, position, out hitOut, true))
		{
			PathFind(hitOut.point, Vector3.zero, false, ray, OnLocalPlayerPathfindCalcComplete);
		}

		//Show UI marker where our player is going
		if (!hold)
		{
			SpawnParticle(hitOut.point);
		}
			
	}


	private void OnLocalPlayerPathfindCalcComplete(Pathfinding.Path _p, Vector3 rotation, bool forceRotation, Ray ray)
	{
		//Added this to fix a weirdness during the initial Space Out phase...
		if(this == null)
		{
			return;
		}

		Pathfinding.ABPath p = ValidatePath(_p);

		if(p != null)
		{
			forceRotationUpdate = forceRotation;
			targetRotation = rotation;
			AssignNewPath(p);
		}
		else
		{
			//Path is null here meaning we are too far away, we need to hone in on the target and try again
			targetProp = null;
			
			//If this path length thing is more complicated then we need a better way to withold this error, its just player location refinement!
			RaycastHit hitOut;
			MathUtil.RayCastPlane(ray, position, out hitOut);	//Want the point 10 or so units from where the ray origin is
			Vector3 moveTarget;
			Vector3 moveForward;
			FindFurthestWalkablePoint(position, hitOut.point, out moveTarget, out moveForward);
			//Pathfind towards the target location and return that path if its ok to go there then pathfind ther
			Vector3 rot = Quaternion.LookRotation(moveForward).eulerAngles;
			PathFind(moveTarget, rot, true, (Pathfinding.Path _p2) => 
			{
				if(this == null)
				{
					return;
				}
				p = ValidatePath(_p2);
				if (p != null)
				{
					AssignNewPath(p);
				}
				else
				{
					Debug.Log("Not going anywhere, too far");
				}
			});
		}
	}

	/// <summary>
	/// Accepts only error-free ABPaths with a total length of at most 30. Anything else yields
	/// null.
	/// </summary>
	private static Pathfinding.ABPath ValidatePath(Pathfinding.Path path)
	{
		Pathfinding.ABPath p = path as Pathfinding.ABPath;

		if (p == null)
		{
			Debug.LogError("This function only handles ABPaths, do not use special path types");
			return null;
		}

		if (p.error)
		{
			Debug.LogError("Pathfinder error: " + p.errorLog);
			return null;
		}
		else if (p.GetTotalLength() > 30.0f)
		{
			//Dont move! Dont even rotate! but this path isnt ready anyways
			return null;
		}

		return p;
	}

	void UseItemOnSelf()
	{
		if(cachedItem != null)
		{
			ItemManager.Instance.TryUseFunctionalItem(cachedItem.ItemKey);
			cachedItem = null;
		}	
	}

	void SpawnParticle(Vector3 point)
	{
		GameObject r = Instantiate(WalkParticle) as GameObject;
		r.transform.position = point + Vector3.up * 0.1f;
	}

	protected override void OnCompletedPath()
	{
		base.OnCompletedPath();

		//This may be null if we are touching the walls or running into them
		if(targetProp != null)
		{
			//Make sure to start a transaction before interacting with a prop
			Singleton<Requests.RequestManager>.Instance.UserTransactionStack.Start(Singleton<GameCore>.Instance.SmartFox, "PlayerInteraction", null);

			try
			{
				//NOTE: We cant actually interact with props if they are not interactive
				if (targetProp.IsInteractive)
				{
					//We are at our destination, check to see if this is interactive
					//At this point you must be authed or something for the results to return
					//I dont actually want to do this, we can automatically interact and repeat interactions
					//BUT ONLY WITH NULL CACHED ITEM
					bool conditionsMet = false;
					bool uiAction = false;
					bool requiresItem = false;
					bool showWrongItemDialogue = false;
					//Cycle through all access bits and trigger inside of triggers if they exist
					//Loop through the sections of this interactive element (Open Cabinet, Open Door, Win Game, Take Key, etc.)
					foreach (InteractionSystem.Triggers.Trigger trigger in targetProp.stateMachine.CurrentState.Triggers)
					{
						//The base trigger interaction is just a button click
						if (trigger is TriggerInteract && cachedItem == null)
						{
							//Do the thing
							trigger.TriggerActions(targetProp);
						}

						if (trigger is TriggerInteract)
						{
							uiAction = true;
						}
						//We have a dialogue fragment that is shown when the user clicks on the prop but doesnt have the correct item selected to activate the prop (i.e. a locked door)
						//interactive point...
						//The dialogue is sadly hardcoded, im a bad boy. It shows the generic PropDialog if they dont have the item needed.
						//Implementing items like this is really super indirect and promotes zero data driven approaches

						if (trigger is TriggerUseItem)
						{
							requiresItem = true;	//This prop requires an item to use
							if (cachedItem != null)
							{
								TriggerUseItem t = trigger as TriggerUseItem;
								showWrongItemDialogue |= t.ShowWrongItemDialogue;
								bool correctItemForTheTask = false;

								//Check for Key
								if (t.ItemKey != null && t.ItemKey != "")
								{
									if (t.ItemKey == cachedItem.defn.key)
									{
										correctItemForTheTask = true;
									}

									Debug.Log("Trying to use Item with key [" + cachedItem.ItemKey + "] on a prop that requires key [" + t.ItemKey + "]");
								}

								//If we can use the item via tags as well
								if (t.ItemTag != null && t.ItemTag != "")
								{
									if (t.ItemTag == cachedItem.defn.subCategory)
									{
										correctItemForTheTask = true;
									}

									if (cachedItem.HasTag(t.ItemTag))
									{
										correctItemForTheTask = true;
									}

									Debug.Log("Trying to use Item with key [" + cachedItem.defn.key + "] of type [" + cachedItem.defn.subCategory + "] with tags [" + cachedItem.defn.tags + "] on a prop that requires tag [" + t.ItemTag + "]");
								}

								if (correctItemForTheTask)
								{
									//Using this item requires x amount of it we need to check here
									if (cachedItem.Count >= t.AmountNeeded)
									{
										//Simulate a click with a context that contains the correct item
										InteractionContext context = new InteractionContext();
										context.prop = targetProp;
										context.item = cachedItem;
										trigger.TriggerActions(context);

										//Check conditions if this is the first of its kind we do this on
										if (!conditionsMet)
										{
											conditionsMet = true;

											//Make sure we have all conditions met before declaring interaction happy
											Condition[] conditions = trigger.GetComponents<Condition>();
											for (int i = 0; i < conditions.Length; i++)
											{
												if (!conditions[i].ConditionMet)
												{
													conditionsMet = false;
													break;
												}
											}
										}

									}
									else
									{
										Debug.Log("You need " + t.AmountNeeded + " " + cachedItem.defn.name + " to perform this action.");
									}
								}
							}
						}

						//This is the same as the TriggerUseItem, we just dont remove from the inventory...
						if (trigger is TriggerUseQuestItem)
						{
							requiresItem = true;
							showWrongItemDialogue |= ((TriggerUseQuestItem)trigger).ShowWrongItemDialogue;

							//If we have selected a cached item, compare it, give it to the prop and see if it has enough
							if (cachedItem != null)
							{
								Debug.Log("Trying to use Item [" + cachedItem.ItemKey + "] on a prop that takes quest items");

								//Give whatever we have to the prop
								QuestSystem.QuestEvent q = new QuestSystem.QuestEvent("UseItemOnProp", cachedItem.defn.key);
								q.Path = targetProp.Path;
								q.Key = cachedItem.defn.key;
								q.parameters.Add("propKey", targetProp.propKey);
								q.parameters.Add("amount", cachedItem.Count);
								bool eventConsumed = QuestSystem.QuestManager.Instance.ProcessEvent(q);
								if (eventConsumed)
								{
									//We got te neccessary items
									InteractionContext context = new InteractionContext();
									context.prop = targetProp;
									context.item = cachedItem;
									trigger.TriggerActions(context);
									conditionsMet = true;
								}
							}
						}
					}
					//At this point you are either A) Trying to use a Tool/item on a prop or B) Just clicked a prop

					//Trigger interactive dialog
					if (cachedItem == null && !targetProp.propKey.StartsWith("NPC") && PropDialog == null)
					{
						ExeQ.ExecutionGraph dial = InteractionSystem.Manager.PropManager.Instance.GetDialogue( targetProp.prefabName, "" );
						if ( dial != null)
						{
							DialogOptions dialogOption = new DialogOptions { isPlayerChat = true };

							PropDialog = UIGamePanelManager.Instance.BeginBanter(dial, SpeechPoint ?? transform, avatar, UIDialog.DialogType.Background, string.Empty, dialogOption);
						}
					}

					//If we missed and the prop requires an item for use, show missing tool dialog
					if (requiresItem)
					{
						if(cachedItem != null)
						{
							if(!conditionsMet)
							{
								if(targetProp.propKey.StartsWith("NPC"))
								{
									if(showWrongItemDialogue)
									{
										ExeQ.ExecutionGraph p = QuestSystem.QuestManager.Instance.GetNpcItemDialogue(targetProp.propKey, cachedItem.ItemKey);

										if(p != null && targetProp.Ai != null)
										{
											UIGamePanelManager.Instance.BeginBanter(p, targetProp.Ai.SpeechPoint ?? targetProp.Ai.transform, targetProp.Ai.avatar, UIDialog.DialogType.Foreground, targetProp.propKey, new DialogOptions());
										}
									}
								}
								else
								{
									AR_AudioManager.Instance.PlayUIAudio("WrongItem");
									avatar.PlayAnimation("HeadShake", false);

									if (PropDialog == null)
									{
										ExeQ.ExecutionGraph p = InteractionSystem.Manager.PropManager.Instance.GetDialogue(targetProp.prefabName, cachedItem.ItemKey);
										if (p != null)
										{
											DialogOptions dialogOption = new DialogOptions { isPlayerChat = true };

											PropDialog = UIGamePanelManager.Instance.BeginBanter(p, SpeechPoint ?? transform, avatar, UIDialog.DialogType.Background, string.Empty, dialogOption);
										}
									}
								}
							}
						}
					}

					//Exercise is made up of Row.Column.PropName ABC.3.Swatter for instance
					string usequest = targetProp ? targetProp.roomKey + "." + targetProp.propKey : "Null";

					//If this is an NPC, dont track
					if (cachedItem == null && !usequest.StartsWith("NPC", StringComparison.InvariantCulture))
					{
						string trackKey = "PropUse";

						Plist data = new Plist ();
						data.Add ("key", usequest);

						Log.TrackEvent (trackKey, data);

						Log.TrackGA (trackKey + ":" + usequest);

						Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.PropUse);
					}
					else if (cachedItem != null)
					{
						// Item use is logged as success or failure according to conditionsMet.
						string trackKey = conditionsMet ? "ItemUse" : "ItemUseFail";

						Tracking.ActivityType type = conditionsMet ? Tracking.ActivityType.ItemUse : Tracking.ActivityType.ItemUseFail;

						string ikey = cachedItem.ItemKey;

						Plist data = new Plist ();
						data.Add ("itemkey", ikey);
						data.Add ("propKey", usequest);

						Log.TrackEvent (trackKey, data);

						Log.TrackGA (trackKey + ":" + ikey + ":" + usequest);


						Singleton<Tracking.TrackingManager>.Instance.OnActivity(type);
					}
				}

				//Destination reached	
				cachedItem = null;
				targetProp = null;

			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				//Make sure to end the transaction no matter what
				Singleton<Requests.RequestManager>.Instance.UserTransactionStack.End("PlayerInteraction");
			}
		}
	}

	/// <summary>
	/// Sends the destination rather than the current position, as three doubles in one request.
	/// </summary>
	void SendPathFind()
	{
		//With X, Y and Z we cant guarantee thay they contain the same values when they arrive on the other side (which they dont)
		System.Collections.Generic.List<Sfs2X.Entities.Variables.UserVariable> l = new System.Collections.Generic.List<Sfs2X.Entities.Variables.UserVariable>();
		l.Add(new Sfs2X.Entities.Variables.SFSUserVariable("x", (double)targetPosition.x));
		l.Add(new Sfs2X.Entities.Variables.SFSUserVariable("y", (double)targetPosition.y));
		l.Add(new Sfs2X.Entities.Variables.SFSUserVariable("z", (double)targetPosition.z));

		Singleton<GameCore>.Instance.SendUserVariablesUpdate(new Sfs2X.Requests.SetUserVariablesRequest(l));
	}

	public override void StopAvatar()
	{
		base.StopAvatar();
		// Resends the target after the base stop so the server copy follows it.
		SendPathFind();
	}

	public override void ChangeAvatar(string newAvatar)
	{
		Debug.Log("Calling to change " + newAvatar + " VS " + avatar.avatarConfig);

		//Remember my character
		Debug.Log("Cheating Change Avatar: " + newAvatar);
		Singleton<GameCore>.Instance.SaveAvatar();
		base.ChangeAvatar(newAvatar);
	}

	//Finds the furthest furthest walkable point I can see from my position to that point
	//This function is a bit hefty and queries the navmesh a few times. Should be fine for an occasional use...
	static void FindFurthestWalkablePoint(Vector3 from, Vector3 to, out Vector3 point, out Vector3 direction)
	{
		float grndY = from.y;

		//Binary search for the closest bit of navmesh we are trying to reach starting at our feet since we know we can be there
		float radius;
		Vector3 offsetDir;
		Vector3 testPos;
		RaycastHit hitOut;
		direction = (to - from).normalized;
		for (int i = 0; i < 5; i++)
		{
			//Are we close enough to where we are moving to that we can stop?
			//Distance can be 30 max
			radius = Vector3.Distance(from, to);
			if (radius <= 0.3f)
			{
				break;
			}

			//Half the radius for our search
			radius /= 2.0f;
			offsetDir = (radius * direction);

			//Do the movement for radius * r from myself
			testPos = (from + offsetDir);
			Vector3 rayAbove = testPos;
			rayAbove.y += 1.0f;
			var ray = new Ray(rayAbove, Vector3.down);
			bool hitsNav = ExplorableRoomLogic.instance.RayCastNavmesh(ray, 100.0f, testPos, out hitOut, false);

			//The radius needs to be within Y
			bool reachable = Mathf.Abs(grndY - hitOut.point.y) <= (2.5f);

			if (hitsNav && reachable)
			{
				from = testPos;
			}
			else
			{
				//Negative offsetDir
				to -= offsetDir;
			}
		}


		point = from;
	}
}
