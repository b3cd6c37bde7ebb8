/*
 * Drives a non-player character on top of BasePlayer's movement: it walks a looping or one-way
 * route of patrol points, can chase another player, and plays occasional break animations.
 * currentPatrolTarget is the shared state: an index into patrolPoints while patrolling, -1 while
 * idle or following, and -2 while waiting to reach a position set elsewhere. PatrolCoroutine moves
 * that index on and requests paths. Update handles the -2 state, following and idle breaks, then
 * calls base.Update so the path is actually walked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AIPlayer : BasePlayer
{	
	#region Public members

    public Transform[] patrolPoints;
    public Transform guardPoint;
    public float speed = 0.5f;
    public bool loopPatrol = true;
    public bool doIdleBreakAnimation = false;
	public bool doPatrolBreakAnimation = false;

	/// <summary>
	/// Set to have the AI follow and watch the target.
	/// </summary>
	/// <value>The follow target.</value>
	public BasePlayer FollowTarget
	{
		get { return followTarget; }
		set 
		{ 	
			// A zero followLastSeen means the target has not been seen yet, so the next Update
			// asks for a path at once.
			followLastSeen = Vector3.zero;
	
			if (followTarget != value)
			{
				followTarget = value;
				
				// The guard point is preferred over the route, and its rotation is forced on
				// arrival.
				if (followTarget == null && !endFollowOnCollision)
				{
					if (guardPoint != null)
					{
						PathFind(guardPoint.position, guardPoint.eulerAngles, true);
					}
					
					else
					{
						ContinuePatrolFromNearestPoint();
					}
				}
				else
				{
					// Parking the index at -1 holds PatrolCoroutine in its wait loop while a
					// target is followed.
					currentPatrolTarget = -1;	
				}
			}
		}
	}
	
	public float followDistance;
	
	public bool endFollowOnCollision;
	
	#endregion

	#region Protected members
	
	/// <summary>
	/// -1 means not patrolling, -2 means waiting to reach targetPosition, and 0 or more is the
	/// patrol point being walked to.
	/// </summary>
	protected int currentPatrolTarget = -1;
	
	protected Vector3 followLastSeen = Vector3.zero;
	
	protected bool pathfindOnStart = true;
	
	/// <summary>
	/// nextIdleBreak counts down in seconds and is re-rolled each time a break starts.
	/// </summary>
	protected float nextIdleBreak = 7, lastPatrolBreakTime;
	
	protected bool doingBreakAnimation;
	
	#endregion

	#region Private members
	private BasePlayer followTarget;
	#endregion

	#region Unity Lifecycle
	protected override void Start() 
	{
		base.Start();
		// At least two points are needed: the character is placed on the first and sent to the
		// second.
		if (patrolPoints != null && patrolPoints.Length > 1 && pathfindOnStart) 
		{
			this.cachedTransform.position = patrolPoints[0].position;
			currentPatrolTarget = 1;
			PathFind (patrolPoints[1].position, Vector3.zero);
		}
		
	}
	
	private void OnEnable() 
	{
		// A coroutine started by name can later be stopped by that same name, and it restarts on
		// every enable.
		StartCoroutine("PatrolCoroutine");
	}
	
	private void OnDisable()
	{
		StopCoroutine("PatrolCoroutine");
	}
	
	protected override void Update()
	{	
		if (currentPatrolTarget == -2) //special state called by script during tutorials to let the move check if it reached it's destination
		{
			if (Vector3.Distance(position, targetPosition) < 0.5f)
			{
				if (patrolPoints.Length > 0)
				{
					currentPatrolTarget = 0;
					PathFind (patrolPoints[currentPatrolTarget].position, Vector3.zero);
				}
				else
				{
					currentPatrolTarget = -1;
				}
			}
		}
		else if (FollowTarget != null) 
		{
			Vector3 diff = this.cachedTransform.position - FollowTarget.position;
			// A squared distance below 1 means the two are within one unit.
			if (diff.sqrMagnitude < 1) 
			{
				if (endFollowOnCollision)
				{
					FollowTarget = null;
					currentPatrolTarget = -1;
				}

                StopAvatar();
			} 
			else 
			{
				// A new path is requested only after the target has moved more than about 1.41
				// units (squared distance 2) from where it was last seen, so the path is not
				// rebuilt every frame.
				if (followLastSeen == Vector3.zero || (followLastSeen - FollowTarget.position).sqrMagnitude > 2) 
				{
					followLastSeen = FollowTarget.position;
					var pathCallback = new OnPathDelegate(OnFollowPathComplete);
					PathFind(followLastSeen, Vector3.zero, callbackOverride: pathCallback);
				}
				else if ((cachedTransform.position - followLastSeen).sqrMagnitude < 1f) 
				{
					if (followDistance > 0)
					{
						// This compares the squared distance with followDistance, so following
						// stops once that squared distance is exceeded.
						if ((cachedTransform.position - FollowTarget.position).sqrMagnitude > followDistance)
						{
							FollowTarget = null;
						}
					}

					if (FollowTarget != null)
					{
						followLastSeen = FollowTarget.position;
						var pathCallback = new OnPathDelegate(OnFollowPathComplete);
						PathFind(followLastSeen, Vector3.zero, callbackOverride: pathCallback);
					}
				}
			} 
		}
		else if (doIdleBreakAnimation && currentPatrolTarget < 0 && !doingBreakAnimation)
		{
			// The countdown only runs while the character is neither following nor patrolling.
			nextIdleBreak -= Time.deltaTime;
			if (nextIdleBreak < 0)
			{
				StartCoroutine(IdleBreakCoroutine());
			}
		}
		
		base.Update();
	}

	public void OnFollowPathComplete (Path _p) 
	{
		if (followTarget != null)
			OnPathComplete(_p);
	}

	protected override float SpeedModifier ()
	{
		return speed;
	}
	
	protected IEnumerator IdleBreakCoroutine()
	{
		doingBreakAnimation = true;
		nextIdleBreak = UnityEngine.Random.Range(7.0f, 12.0f);
		
		avatar.PlayAnimation("IdleBreak", false);
		// We need to wait one frame so that Unity can calculate the animator state info.
		yield return 0;

		AnimatorStateInfo state = avatar.characterAnim.animator.GetNextAnimatorStateInfo(0);
		// A length of 0 means there is no next state, so the wait is skipped.
		if (state.length > 0) 
		{
			yield return new WaitForSeconds(state.length);
		}

		doingBreakAnimation = false;
	}
	#endregion

	#region Patrol
	protected IEnumerator PatrolCoroutine () 
	{
		// The coroutine idles until the route has at least two points.
		while (patrolPoints == null || patrolPoints.Length <= 1) 
		{
			yield return 0;
		}
	 
		while (true) 
		{
			while (currentPatrolTarget < 0) 
			{
				yield return 0;
			}
			// Arrival means being within one unit. For example, with three points, index 2 goes to
			// 3, which becomes 0 when looping or -1 when not.
			if ((position - patrolPoints[currentPatrolTarget].position).sqrMagnitude < 1) 
			{
				currentPatrolTarget++;
				if (currentPatrolTarget >= patrolPoints.Length) 
				{
					if (loopPatrol) 
					{
						currentPatrolTarget = 0;
					} 
					else 
					{
						currentPatrolTarget = -1;
					}
				}
				if (currentPatrolTarget >= 0) 
				{
					yield return new WaitForSeconds(0.5f);
					
					// start patrol break animation randomly
					if (doPatrolBreakAnimation && UnityEngine.Random.value > 0.5f && Time.time - lastPatrolBreakTime > 5 && avatar.characterAnim != null)
					{
						lastPatrolBreakTime = Time.time;
						
						doingBreakAnimation = true;
						
						yield return new WaitForSeconds(0.5f);
						avatar.PlayAnimation("PatrolBreak", false);
						
						// We need to wait one frame so that Unity can calculate the animator state info.
						yield return 0;
						AnimatorStateInfo state = avatar.characterAnim.animator.GetNextAnimatorStateInfo(0);

						yield return new WaitForSeconds(state.length + 0.5f);
						doingBreakAnimation = false;
					}
					else
					{
						yield return new WaitForSeconds(1.5f);
					}
					// Following can set the index to -1 during the waits above, so it is checked
					// again before requesting the next path.
					if (currentPatrolTarget >= 0)
					{
						PathFind(patrolPoints[currentPatrolTarget].position, Vector3.zero);
					}
				}
			}
			yield return 0;
		}
	}
	
	/// <summary>
	/// The nearest point is found by squared distance, and ties keep the lower index.
	/// </summary>
	protected void ContinuePatrolFromNearestPoint()
	{	
		if (patrolPoints != null && patrolPoints.Length > 0)
		{
			currentPatrolTarget = 0;
			for (int i = 1; i < patrolPoints.Length; i++)
			{
				if ((patrolPoints[i].position - position).sqrMagnitude < (patrolPoints[currentPatrolTarget].position - position).sqrMagnitude)
				{
					currentPatrolTarget = i;
				}
			}
			
			PathFind(patrolPoints[currentPatrolTarget].position, Vector3.zero);
		}
	}
	#endregion
}
