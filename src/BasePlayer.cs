using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class BasePlayer : MonoBehaviour 
{
	public VisualAvatar avatar;
	
	public bool IsPathFinding {get;protected set;}
	
	/// <summary>
	/// Is true when the player has a position that differs from the moveTarget
	/// </summary>
	/// <value><c>true</c> if this instance is moving; otherwise, <c>false</c>.</value>
	public bool IsMoving
	{
		get
		{
			float dist = (cachedTransform.position - targetPosition).sqrMagnitude;
		
			// The player counts as moving when more than about 0.32 units (square-magnitude 0.1)
			// from the target and moveSpeed is above 0.01.
			return (dist >= .1f && moveSpeed > .01f) ? true : false;	
		}
	}

	public Vector3 position
	{
		get { return cachedTransform.position; }
		set { cachedTransform.position = value; }
	}
	
	private float moveSpeed;

 	private Transform speechPoint;

	/// <summary>
	/// The top-most point on this player, used for text balloons
	/// </summary>
	/// <value>The speech point.</value>
	public Transform SpeechPoint
	{
		get
		{
			if (speechPoint == null)
			{
				// Looked up lazily. If there is no SpeechPoint, the search repeats on every call
				// and returns null.
				var sp = GetComponentInChildren<SpeechPoint>();
				if (sp != null)
				{
					speechPoint = sp.transform;
				}
			}
			
			return speechPoint;
		}
	}
	
	protected virtual float SpeedModifier()
	{
		return 1.0f;
	}
	
	#region Locomotion
	protected Vector3 targetPosition;/// where we move to in a straight line. Overriden by path if in use
	protected Vector3 targetRotation = Vector3.zero;
	protected bool forceRotationUpdate = false;/// if false, we will only update rotation when pathmoving
	private Vector3 hitPosition;
	protected float distToNextPoint;
	protected List<Vector3> path = new List<Vector3>();
	/// <summary>
	/// Last point we were at, or should have been at an intermediate
	/// </summary>
	protected Vector3 prevPath = Vector3.zero;
	
	// We disallow locomotion while the game is paused
	public bool LocomotionDisabled
	{
		get;
		protected set;
	}
	
	//sets an offset for visual effect on following paths
	private static Vector3 pathOffset = new Vector3(0, -0.15f, 0);
	
	protected Transform cachedTransform;//we can't use inverse kinematics and simultaneously not have character controller attached
	#endregion

	#region Input Control
	protected bool leftMouseDown;/// toggles once when button is first pushed down. for lock movement.
	protected bool leftMouseHold;/// toggles once when button released up. for lock movement.
	protected bool rightMouseDown;/// toggles once when button is first pushed down. for lock movement.
	protected bool rightMouseHold;/// toggles once when button released up. for lock movement.
	#endregion
	

	
	protected virtual void Awake()
	{
		cachedTransform = transform;
	}

	// Use this for initialization
	protected virtual void Start () 
	{
		// pathOffset has a negative y, so the target starts 0.15 above the transform. For example,
		// y 0 gives a target y of 0.15.
		targetPosition = cachedTransform.position - pathOffset;
		prevPath = targetPosition;
	}

	public void DisableLocomotion()
	{
		LocomotionDisabled = true;
	}
	
	public void EnableLocomotion()
	{
		LocomotionDisabled = false;
	}
	
	// Update is called once per frame
	protected virtual void Update () 
	{
		DoLocomotion();
	}

	/// <summary>
	/// Moves the avatar and turns it toward direction. Contains no typical Unity methods (e.g. Awake), for inheritance purposes
	/// </summary>
	protected void DoLocomotion()
	{
		// While disabled, neither position nor rotation changes.
		if(LocomotionDisabled)
			return;
		
		Vector3 expectedPosition = targetPosition;
		// This is the distance to the final target, not to the next waypoint.
		float remainingDistance = Vector3.Distance (targetPosition, position);

		//pathfinding support
		if ( path.Count > 0 ) 
		{
			//The next target point
			expectedPosition = path[0];
			
			//direction to next point	
			Vector3 withYPosition = Pathfinding.AstarMath.NearestPointStrict(
				prevPath,
				cachedTransform.position,
				expectedPosition);
			 
			//check if we are close enough to the next one
			//if we are, proceed to next one
			if(Vector3.SqrMagnitude (expectedPosition - withYPosition) < 0.125f)
			{
				// prevPath takes the actual position rather than the waypoint, so the next segment
				// starts where the player really is.
				prevPath = position;
				path.RemoveAt(0);
				
				if (path.Count > 0)
				{
					expectedPosition = path[0];
				    distToNextPoint = (path[0] - prevPath).magnitude;
				}
				else
				{
					OnCompletedPath();
					distToNextPoint = 0; //avoids a divide by 0 error, which would stop player vertical movement
				}
			}
		}
		
		//direction to next point	
		Vector3 dir = expectedPosition - cachedTransform.position;
		float dist = dir.magnitude;

		//compute final position
		Vector3 finalPosition = cachedTransform.position;

		if(distToNextPoint > 0)
		{
			//Vertical 2D interpolation
			finalPosition.y = Mathf.Lerp(expectedPosition.y, prevPath.y, dist / distToNextPoint);	
		}
		else
		{	
			//Vertical 1D interpolation
			finalPosition.y = Mathf.Lerp(finalPosition.y, expectedPosition.y, 50.0f*Time.smoothDeltaTime);
		}

		// Within 0.25 units of the target this is 0 (the dead zone). For example, 0.75 units away
		// gives 0.5, and 1.25 or more gives 1.
		moveSpeed = Mathf.Clamp((targetPosition - finalPosition).magnitude - 0.25f, 0f, 1f);

		//========= ANIMATION vars
		const float bigTurn = 7f;
		float angleDiff = 0f;
		//Determine animation anglar rotation
		if( moveSpeed >0.01f ) // are we walking?
		{
			//we want to figure out the angle from our fwd vector to the vector we want to face (move direction)
			
			Vector3 avatarFacingDir = cachedTransform.forward;
			Vector3 crossProduct = Vector3.Cross(avatarFacingDir, dir.normalized);
			// The sign comes from the cross product's y: negative turns one way, positive the
			// other.
			float rot = Vector3.Angle(avatarFacingDir, dir.normalized) * (crossProduct.y < 0 ? -1 : 1);
			
			//The animation player will use this value to determine which direction and how hard to turn
			angleDiff = rot;
		}
		
		// The big-turn value is passed only while more than 0.3 units from the final target.
		float usedBigTurn = remainingDistance > .3f ? bigTurn : 0;
		if (avatar)
		{
			avatar.DoLocomotion(usedBigTurn, angleDiff);
		}
		
		//===============
		// Target facing
		//===============
		//tells the avatar to turn
		float desiredFacingAngle = 0f;
		bool didUpdateFacingAngle = false;
		bool processUpdateFacingAngle = false;
		//if we are moving, make sure we are facing the direction we walk
		if( moveSpeed > .01f ) 
		{
			desiredFacingAngle = Quaternion.LookRotation(dir).eulerAngles.y;	
			didUpdateFacingAngle = true;
			processUpdateFacingAngle = true;
		}
		//if we are in a stationary position, check if there is a target orientation
		else if( path.Count == 0 ) 
		{	
			// && binds before ||, so any non-zero targetRotation is always applied.
			// forceRotationUpdate matters only when targetRotation is zero.
			if( targetRotation.sqrMagnitude > 0.0f || forceRotationUpdate && (cachedTransform.eulerAngles - targetRotation).sqrMagnitude > 0.1f) 
			{
				desiredFacingAngle = targetRotation.y;
				didUpdateFacingAngle = true;
			}	
		}
		//=========================
		// End target facing angle
		//=========================

		if (didUpdateFacingAngle)
		{
			//TURN TO FACE
			cachedTransform.eulerAngles = new Vector3 (
				cachedTransform.eulerAngles.x, 
				Mathf.LerpAngle(cachedTransform.eulerAngles.y, desiredFacingAngle, 12 * Time.smoothDeltaTime), 
				cachedTransform.eulerAngles.z);
		}

		//apply speed modifier while moving
		if(processUpdateFacingAngle) finalPosition += dir.normalized * Time.smoothDeltaTime * 5.5f * SpeedModifier();
		
		// Called before the transform moves, so prev is the old position.
		OnMove(position, finalPosition);
		
		Debug.DrawLine(position, finalPosition, Color.blue, 5f);	
		cachedTransform.position = finalPosition;	
	}

	protected virtual void OnMove(Vector3 prev, Vector3 curr)
	{
	}
	
	public virtual void StopAvatar() 
	{
		IsPathFinding = false;
		// Pointing the target at the current position makes IsMoving false and moveSpeed fall to
		// 0.
		targetPosition = position;
		path.Clear();
	}

	public virtual void Emote(string EmotionType)
	{
		StopAvatar();
		
		// An unknown emote type still stops the avatar but sets no action.
		switch (EmotionType) {
			case "SHRUG":
				avatar.action = new VisualAvatar.AvatarAction
				{
					customController = Resources.Load("Animations/Emotes/PlayerEmoteAngry") as RuntimeAnimatorController
				};
				break;
			case "BECKON":
				avatar.action = new VisualAvatar.AvatarAction
				{
					customController = Resources.Load("Animations/Emotes/PlayerEmoteBeckon") as RuntimeAnimatorController
				};
				break;
			case "DANCE":
				avatar.action = new VisualAvatar.AvatarAction
				{
					customController = Resources.Load("Animations/Emotes/PlayerEmoteDance") as RuntimeAnimatorController
				};
				break;
			case "WAVE":
				avatar.action = new VisualAvatar.AvatarAction
				{
					customController = Resources.Load("Animations/Emotes/PlayerEmoteWave") as RuntimeAnimatorController
				};
				break;
		}
	}

	#region Chat
	public void Speak(string message, DialogOptions.Originator originator = DialogOptions.Originator.npc)
	{
		if (avatar == null)
		{
			Debug.LogWarning("Player with missing Avatar trying to chat!");
			return;
		}

		UIGamePanelManager.Instance.PlayerChatBubble(message, this, originator);
	}
	#endregion
	
	#region Path following

	public void RotateTo(Vector3 eulerAngles)
	{
		targetRotation = eulerAngles;
	}
	
	public void RotateToFace(Transform target) 
	{
		// LookAt is used only to compute the wanted rotation and is then undone; the visible turn
		// happens in DoLocomotion.
		var prev = cachedTransform.localEulerAngles;
		cachedTransform.LookAt(target, Vector3.up);
		targetRotation = cachedTransform.eulerAngles;
		cachedTransform.eulerAngles = prev;
	}
	
	public void MoveToTarget(Transform target)
	{
		targetPosition = target.position;
		targetRotation = target.eulerAngles;
	}
	
	public void SnapToTarget(Transform target)
	{
		targetPosition = target.position;
		targetRotation = target.eulerAngles;
		position = targetPosition;		
		gameObject.transform.rotation = Quaternion.Euler(targetRotation);
	}
	
	public void PathFind (Vector3 pos, Vector3 rot, bool forceRotationUpdate, Ray ray, OnPathComplexDelegate callback)
	{
		//send the path calculation to be done w/path finding
		PathFind (pos, new OnPathDelegate((path) => {callback(path, rot, forceRotationUpdate, ray);}));
	}
	
	public void PathFind (Vector3 pos, Vector3 rot, bool forceRotationUpdate = false, OnPathDelegate callbackOverride = null)
	{
		//default is to face the direction walked
		targetRotation = rot;
		this.forceRotationUpdate = forceRotationUpdate;
		
		PathFind(pos, callbackOverride);
	}

	void PathFind(Vector3 pos, OnPathDelegate callbackOverride = null)
	{
		//be sure to cast to the right point
		hitPosition = pos;

		// This is the plain distance. Closer than 0.1 units, no path is requested and
		// IsPathFinding is left unchanged.
		float distSq = (pos - cachedTransform.position).magnitude;
		if(distSq < 0.1f)
			return; //we are already at our destination
		
		if(ExplorableRoomLogic.instance)
		{
			// Path results come back later through the callback, not within this call.
			Path p = ABPath.Construct (cachedTransform.position, pos,
				callbackOverride ?? OnPathComplete);
			AstarPath.StartPath (p);
		}
		else
		{
			// Without world logic, the player walks straight to pos. distToNextPoint is set so the
			// height blend still works.
			Debug.LogWarning("Can't pathfind- no world logic component exists");
			prevPath = cachedTransform.position;
			targetPosition = pos;
			distToNextPoint = distSq;
		}

		IsPathFinding = true;
		// Cleared here and set again only by AssignNewPath.
		holdMoveDirection = Vector3.zero;
	}
	
	/// <summary>
	/// Static, so one instance serves every player.
	/// </summary>
	protected static StartEndModifier statEndMod = new StartEndModifier() { 
		exactEndPoint = StartEndModifier.Exactness.ClosestOnNode, 
		useGraphRaycasting = true 
	};
	public virtual void OnPathComplete (Path _p) 
	{
		// A destroyed Unity object compares equal to null, and the callback can arrive after
		// destruction.
		if (this == null)
			return; //race condition during transition
		
	    ABPath p = _p as ABPath;
	    if (p == null)
		    throw new System.Exception("This function only handles ABPaths, do not use special path types");
    
		// A failed path is ignored and the current path is kept.
		if (p.error) 
		    return;
		
		Debug.DrawLine(p.startPoint, p.endPoint, Color.gray, 5);
		AssignNewPath(p);
	}
	
	public void AssignNewPath (ABPath p)
	{
		// The modifiers must run first, because vectorPath is read right after and the list is
		// used by reference.
		SetPathingModifiers(p);

		// Get the smoothed path
		path = p.vectorPath;
	  	
		// remove extra points if within a certain range to create simpler
		// paths
		if(path.Count > 1f)
		{
			//loop over all path points and remove particle points
			for(int i = 0; i < path.Count-1; i++)
			{
				// Of two points closer than 0.2, the earlier one is removed, so the end point
				// always survives. For example, A, B (0.1 from A), C becomes B, C.
				while(Vector3.Distance(path[i], path[i+1]) < 0.2f)
				{
					path.RemoveAt(i);
					if(i >= path.Count-1)
						break;
				}
			}
			//find a good walk direction - if we are walking really far in a single direction, we want a natural holdMove stop
			const float minDir = 0.25f;
			// holdMoveDirection is set to the last segment's direction only when the path spans
			// more than 0.25 units.
			if( (path[path.Count - 1] - path[0]).magnitude > minDir )
				holdMoveDirection = ( path[path.Count - 1] - path[path.Count-2]).normalized;
			
			//remove our own starting position from the list
			if(path.Count > 1)
				path.RemoveAt(0);
		} 
		
		prevPath = cachedTransform.position;
		// Expects at least one point; an empty vectorPath would throw here.
		targetPosition = path[path.Count-1];
		// Measured from the current position, because the height blend in DoLocomotion divides by
		// it.
		distToNextPoint = (path[0] - prevPath).magnitude;
	}
	
	public void SetPathingModifiers(ABPath p)
	{
		//apply the end modifier
		statEndMod.Apply(p);
		
		if (fMod == null) 
		{
			// Added once per GameObject and reused for every later path.
			fMod = gameObject.AddComponent<FunnelModifier>();
		}
		fMod.Apply(p);
	}

	protected virtual void OnCompletedPath()
	{
		IsPathFinding = false;
	}
	#endregion

	#region avatar control
	public virtual void ChangeAvatar(string newAvatar)
	{
		Debug.Log("Calling to change avatar to " + newAvatar+ " (previous "+  avatar.avatarConfig+ ")");
		avatar.ChangePc(newAvatar);
	}
	#endregion

	protected Vector3 holdMoveDirection = Vector3.zero;	
	FunnelModifier fMod;

	public void OnDrawGizmos()
	{
		if(path != null)
		{
			for(int i = 0; i < path.Count; i++)
			{
				if(i == 0)
				{
					Gizmos.color = Color.cyan;
					// The first segment is drawn from prevPath, matching the segment DoLocomotion
					// follows.
					Gizmos.DrawSphere(prevPath, .15f);
					Gizmos.DrawLine(prevPath, path[i]);
				}
				else
				{
					Gizmos.color = Color.yellow;
					Gizmos.DrawSphere(path[i], .15f);
					Gizmos.DrawLine(path[i], path[i-1]);
				}
			}
		}
	}
}
