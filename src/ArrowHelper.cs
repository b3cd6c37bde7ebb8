/*
 * Guides the local player toward a target object in the tutorial by playing a dot trail along an
 * A* path and switching the tap helper's pointer on when the player is near. Each LateUpdate
 * compares the player-to-target distance with a threshold. A far target starts a delayed path
 * request whose callback feeds the trail, and a near target stops it. UpdatePlayers3dTarget sets
 * the target and can postpone showing through Invoke, and HideHelperArrow clears the flags and
 * stops the trail. Start creates the trail instance that the other methods use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using System;
using Battle;

public class ArrowHelper : MonoBehaviour 
{
	[SerializeField]
	private DotTrail dotTrailPrefab;
	private DotTrail dotTrail;

	public Animator animationLink;
	public bool arrowHelperShowing,arrowHelperDelay;
	private bool isWaitingToShow;
	public TutorialManager tutorialManager;
    

	public Camera cam;
    public GameObject targetObject;
    public GameObject PlayersHelperArrow;
	public Quaternion prescribedLookLocation;
	public Vector3 prescribedTargetLocation;
	public Vector3 arrowOffset;

	protected List<Vector3> path= new List<Vector3>();

	public float positionRelativeToPlayer = 1.0f;
	public float thresholdBetweenPointerAndArrow = 3.57f;
	private Vector3 vectorToTarget;
	private float prescribedDirection;
	private float distanceBetweenPlayerAndTarget;

	[SerializeField]
	private float dotTrailStartDelay = 1.0f;

	/// <summary>
	/// Shared by every instance: the path end snaps to the closest point on its node, with graph
	/// raycasting enabled.
	/// </summary>
	protected static StartEndModifier statEndMod = new StartEndModifier {exactEndPoint = StartEndModifier.Exactness.ClosestOnNode, useGraphRaycasting = true };

	
	FunnelModifier fMod;
	SimpleSmoothModifier sMod;

	public Vector3 refVel = Vector3.zero;
	public Vector3 refVel1 = Vector3.zero;
	public Vector3 easedVectorToTarget;
	public float bearingSpeedModifer = 200f;
	public float targetSpeedModifer = 0.1f;
	public float arrowSpeedModifer = 0.1f;
	public float ArrowHelperSmoothTime = 1f;
	public float ArrowHelperMaxSmooth = 1.0f;
	public float FastRotationSpeed = 9000.0f;

	private bool nullifyLateUpdate;

	/// <summary>
	/// Modifies a finished path in place, first with the start/end modifier and then the funnel
	/// modifier, which is added as a component on first use and reused afterwards.
	/// </summary>
	public void SetPathingModifiers(ABPath p)
	{
		statEndMod.Apply (p);
		if (fMod == null) {
			fMod = gameObject.AddComponent<FunnelModifier> ();
		}
		
		fMod.Apply (p);
	}

	bool _targetClose;
	bool testingMode = false;

	/// <summary>
	/// The getter has side effects. It refreshes the distance, starts the 0.3 s fast-rotate window
	/// when the target goes from close to far, and hides a showing arrow while close. With no room
	/// logic, target or player it returns true, so callers hide the arrow. Example: threshold 3.57
	/// and distance 2 gives true.
	/// </summary>
	public bool TargetClose
	{
		get{ 
            
			if (ExplorableRoomLogic.instance == null) {
				
				return true;
			}
            
			if (targetObject == null || ExplorableRoomLogic.instance.localPlayer == null) {
                
				return true;
			}
		
		distanceBetweenPlayerAndTarget = Vector3.Distance(targetObject.transform.position, ExplorableRoomLogic.instance.localPlayer.transform.position);
				
			if (distanceBetweenPlayerAndTarget < thresholdBetweenPointerAndArrow) {
				_targetClose = true;
				
				
			} else {
				if (_targetClose) {
					NullifyLateUpdateAndSetupFastRotate ();
				}
				_targetClose = false;
				

			}

			if (arrowHelperShowing && _targetClose) {
				
				HideHelperArrow ();
			}
			return _targetClose;
		}

	}

	/// <summary>
	/// Other methods that touch dotTrail depend on this instance existing; the helper arrow is also
	/// detached from its parent and given unit scale.
	/// </summary>
	void Start ()
    {	
		dotTrail = Instantiate(dotTrailPrefab) as DotTrail;
        if (cam == null) {
            cam = Camera.main;
        }
		
		if (testingMode) {
			if (targetObject == null) {
			targetObject = GameObject.CreatePrimitive (PrimitiveType.Sphere);
				tutorialManager.tapHelper.SetTapHelpersTarget (targetObject,Vector3.zero);
			}

			if(PlayersHelperArrow==null){
			PlayersHelperArrow = GameObject.CreatePrimitive (PrimitiveType.Sphere);
			}

		}


        
		PlayersHelperArrow.transform.parent = null;
		PlayersHelperArrow.transform.localScale = Vector3.one;
		HideHelperArrow ();
		animationLink.SetBool ("visible", false);
	
	}

	/// <summary>
	/// A null target hides and returns. A positive delay cancels any pending ShowHelperArrow so
	/// only the latest delay counts, hides at once and sets arrowHelperDelay so LateUpdate skips.
	/// Zero delay marks the arrow as showing, and LateUpdate then decides by proximity.
	/// </summary>
	public void UpdatePlayers3dTarget(GameObject g,float delay = 0f,Vector3 offset = default(Vector3))
	{
		TutorialLog.UpdateLog ("Setting target");
		this.targetObject = g;

		if (g == null) {
			HideHelperArrow ();

			return;
		}

		tutorialManager.tapHelper.SetTapHelpersTarget(g,offset);

		if (delay > 0f) {
			if(IsInvoking("ShowHelperArrow")){
			TutorialLog.UpdateLog ("Cancelling an invoke  + ShowHelperArrow ");

				CancelInvoke ("ShowHelperArrow");
			}
						
			TutorialLog.UpdateLog ("Setting target with delay " + delay);
			HideHelperArrow ();
			arrowHelperDelay = true;
			Invoke ("ShowHelperArrow", delay);
			tutorialManager.tapHelper.tapSymbol.SetActive (false);
		} else {
			TutorialLog.UpdateLog ("Setting target with no delay ");
			arrowHelperDelay = false;
			arrowHelperShowing = true;
		}

	}
	
	void ShowArrowHelperBasedOnProxmity()
	{
		if (TargetClose) {
			HideHelperArrow ();
		} else {
			ShowHelperArrow();

		}
	}


	void ShowHelperArrow()
	{
		arrowHelperDelay = false;
		arrowHelperShowing = true;
		TutorialLog.UpdateLog ("Showing helper arrow");

		// Declared as null first so the lambda can refer to itself; each finished trail run calls
		// play again, looping the trail until showing is switched off.
		Action play = null;
		play = () => {
			if(arrowHelperShowing && !isWaitingToShow) {
				StartCoroutine(DelayShowTrail(dotTrailStartDelay, play));
			}
		};
		play();

    }

	/// <summary>
	/// isWaitingToShow stays set across the delay and the async path request, so the repeated
	/// ShowHelperArrow calls from LateUpdate don't stack requests. The target is checked again
	/// after the wait, and the callback plays only if the arrow is still showing.
	/// </summary>
	private IEnumerator DelayShowTrail(float delay, Action onComplete)
    {
		isWaitingToShow = true;
        if (delay > 0.0f)
            yield return new WaitForSeconds(delay);
        
        if (targetObject == null) {
            isWaitingToShow = false;
            yield break;
        }
        
        if (ExplorableRoomLogic.instance == null) {
            Debug.LogError("Exiting delay show trail early.");
            yield break;
        }
        
        var p = ABPath.Construct(ExplorableRoomLogic.instance.localPlayer.position, targetObject.transform.position, (_p) => {
            isWaitingToShow = false;
            if(arrowHelperShowing) {
                SetPathingModifiers(_p as ABPath);
                dotTrail.Play(_p.vectorPath,onComplete);
            }
        });
        AstarPath.StartPath(p, false);
	}


	void ResetArrowPosition()
	{
		TutorialLog.UpdateLog ("Calling reset");

		PlayersHelperArrow.transform.position = ExplorableRoomLogic.instance.localPlayer.transform.position;
	}

	public void CancelInvoke()
	{
		CancelInvoke ("ShowHelperArrow");

	}

	public void HideHelperArrow()
	{
		TutorialLog.UpdateLog ("hiding helper arrow");
		arrowHelperShowing = false;
		arrowHelperDelay = false;
		dotTrail.Stop();
	}

	/// <summary>
	/// Does nothing while a delayed show is pending. During the window after the target leaves
	/// range only FastRotate runs; otherwise proximity picks show or hide and the pointer appears
	/// when close.
	/// </summary>
	void LateUpdate()
    {
		if (targetObject == null ||arrowHelperDelay) {
			return;
		}

		if (nullifyLateUpdate) {
			FastRotate();
			return;
		}
		ShowArrowHelperBasedOnProxmity ();
		tutorialManager.tapHelper.ShowPointer (TargetClose);
    }

	void FastRotate()
	{
	}


	public virtual void OnPathComplete(Path _p)
	{
		ABPath p = _p as ABPath;
		AssignNewPath (p);

	}

	/// <summary>
	/// With three or more points the direction is the normalized sum of the first two unit segment
	/// directions. Example: (1,0,0) and (0,0,1) sum to (1,0,1), giving about (0.707,0,0.707). With
	/// two points it uses the single segment. SmoothDamp eases it before the target location is
	/// placed beside the player.
	/// </summary>
	void AssignNewPath(ABPath p)
	{

		SetPathingModifiers (p);
		path = p.vectorPath;
		for (int i = 0; i < path.Count-2; i++) {
			Debug.DrawLine(path[i], path[i+1], Color.white,1.0f);
		}
		
		
		Vector3 totalVectorToTarget = Vector3.zero;

		if (path.Count >= 3) {
			for (int i = 0; i < 2; i++) {
				totalVectorToTarget = totalVectorToTarget + (path [i + 1] - path [i]).normalized;
			}
			vectorToTarget = totalVectorToTarget.normalized;

		} else {
			vectorToTarget = (path[1]-path[0]).normalized;
		}

		easedVectorToTarget = Vector3.SmoothDamp (easedVectorToTarget, vectorToTarget, ref refVel1, targetSpeedModifer,ArrowHelperSmoothTime,ArrowHelperMaxSmooth);

		prescribedTargetLocation = ExplorableRoomLogic.instance.localPlayer.transform.position + (easedVectorToTarget * positionRelativeToPlayer);
		var look = Quaternion.LookRotation (vectorToTarget);
		// Keeps only the y and w components of the rotation.
		look.x = look.z = 0;
		prescribedLookLocation = look;		
		

	}
	
	void RotateToward()
	{
		
		
		
		float ang = Mathf.Atan2 (vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg;
		Quaternion desiredRotation = Quaternion.AngleAxis (ang-270, Vector3.forward);
		transform.rotation = Quaternion.Slerp (transform.rotation, desiredRotation,Time.deltaTime * 1f);
		
		
	}

	/// <summary>
	/// Only acts when there is a target; the flag is cleared again by SwitchOffNullify after 0.3 s.
	/// </summary>
	void NullifyLateUpdateAndSetupFastRotate()
    {
		
		if (targetObject != null) {
			FastRotate();
			nullifyLateUpdate = true;
			Invoke ("SwitchOffNullify", 0.300f);
		}

	}

	void SwitchOffNullify()
    {
		nullifyLateUpdate = false;
	}
}
