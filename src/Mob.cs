/*
 * Models an AI enemy in an explorable room that patrols or guards a point, chases nearby players,
 * and starts or joins a battle when the local player touches its trigger. Scene-placed mobs are
 * set up by SpawnLocal. Others are set up by UpdateFromXML, which reads the definition, builds the
 * chase range and patrol or guard points on the first load only, then calls UpdateVisual.
 * UpdateVisual swaps between the walking avatar and a battle indicator. The companion
 * MobChaseRange trigger feeds SetChaseTarget, which switches the mob to Alert, sometimes after an
 * alert animation, and each state change is broadcast through stateUpdateCallback. ToXML writes
 * back the attribute names that InitialiseWithDefinition reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Collections;

public class Mob : AIPlayer 
{
	public const string MobNodeName = "mob";
	public const string MobPrefabResourcesPath = "Prefabs/MobPrefab";
	/// <summary>
	/// Passed as the second argument to ExplorableRoomLogic.StartBattle when the local player
	/// touches a mob that is not already in battle.
	/// </summary>
	public bool instanced = false;
	
	public enum State
	{
		Normal,
		Alert,
	}

	private Mob.State currentState = Mob.State.Normal;
	public delegate void OnStateUpdate(Mob.State s);
	/// <summary>
	/// Invoked by the CurrentState setter only, so code that writes currentState directly does not
	/// notify listeners such as MobStateEffects.
	/// </summary>
	public OnStateUpdate stateUpdateCallback;
	
	/// <summary>
	/// The setter ignores assignments equal to the current value, so listeners hear each real
	/// change once.
	/// </summary>
	public Mob.State CurrentState
	{
		get{ return currentState; }
		set
		{
			if( currentState != value )
			{
				currentState = value;
				if( stateUpdateCallback != null )
				{
					stateUpdateCallback(currentState);
				}
			}
		}
	}
	
	public bool drawGizmos = false;

	public string Key = null;
	public string Name = null;
	/// <summary>
	/// Default only; InitialiseWithDefinition overwrites it with the text of the definition's
	/// avatar node.
	/// </summary>
	public string AvatarConfig = "Prefab:Prefabs/NPC/ENM_Bombardier"; 

	/// <summary>
	/// Copied onto the mob's collider by InitialiseWithDefinition, but only when that collider is a
	/// SphereCollider.
	/// </summary>
	public float colliderRadius = 0.8f;
	/// <summary>
	/// Sizes the MobChaseRange trigger and limits picking new targets; a value of zero or less
	/// means InitialiseChase builds no chase range at all.
	/// </summary>
	public float chaseRadius = 6.0f;
	/// <summary>
	/// MobChaseRange drops the target beyond the larger of chaseRadius and giveUpRadius, so a value
	/// below chaseRadius has no effect; with 6 and 8 the mob gives up past 8 units.
	/// </summary>
	public float giveUpRadius = 8.0f;
	/// <summary>
	/// Applied by SpeedModifier in Alert state, e.g. speed 0.5 times 2 gives 1.0 while chasing.
	/// </summary>
	public float chaseSpeedMultiplier = 2.0f;

	public string MobTypeKey = null;
	public List<string> PossibleMobTypeKeys = null;

	public string BattleSceneNameOverride = null;
	public string ExplorableRoomName = null;

	/// <summary>
	/// Built from the room name and Key, e.g. room "cave" and key "m1" give "battle:cave:m1";
	/// before the room name is set it logs an error and returns null.
	/// </summary>
	public string BattleRoomName
	{
		get
		{
			if (!string.IsNullOrEmpty(ExplorableRoomName))
			{
				return ("battle:" + ExplorableRoomName + ":" + Key);
			}
			
			Debug.LogError("Reading battle room name before Explorable room name set [" + Key + "]");
			return null;
		}
	}
	
	public BattleIndicator battleIndicator = null;
	[HideInInspector]
	public XMLNode TransNode = null;
	
	private bool _isLoaded = false;
	public bool IsLoaded
	{
		get { return _isLoaded; }
		set { _isLoaded = value; }
	}

	/// <summary>
	/// Mobs flagged local count as loaded from Start without waiting for XML.
	/// </summary>
	public bool isLocal = false;
	/// <summary>
	/// Taken from the "enterable" attribute on each UpdateFromXML, default true; it gates
	/// JoinBattle and the help signal and drives the crossed-out battle icon.
	/// </summary>
	private bool isEnterable = true;

	/// <summary>
	/// Respawn bounds are only read from and written to XML here, from the spawnMin and spawnMax
	/// attributes.
	/// </summary>
	public int respawnTimeMin = 5;
	public int respawnTimeMax = 10;
	[SerializeField]
	private GameObject isNotEnterableParent;
	[SerializeField]
	private GameObject helpSignalParent;

	/// <summary>
	/// Set from the "help" attribute on each UpdateFromXML and consumed by UpdateVisual, which
	/// clears it once the signal is shown.
	/// </summary>
	private bool needToShowHelpSignal = false;
	/// <summary>
	/// Time.time deadline that ShowHelpSignalCoroutine waits for before hiding the signal.
	/// </summary>
	private float timeToHideHelpSignal = 0.0f;
	
	/// <summary>
	/// True once AttachToProp has stored a non-empty prop path.
	/// </summary>
	public bool IsAttachedToProp { get { return !string.IsNullOrEmpty(_propPath); } }
	
	protected override void Start()
	{
		base.Start();
		
		if (isLocal)
		{
			_isLoaded = true; // Should already be initialised
		}
		
		// Builds the avatar or the battle indicator on the first frame, matching whatever battle
		// flags are already set.
		UpdateVisual();
	}

	/// <summary>
	/// Latch so that OnTriggerStay, which repeats every physics step, starts or joins a battle only
	/// once per contact; OnTriggerExit re-arms it.
	/// </summary>
	private bool hasPlayerTriedToEnter = false;
	/// <summary>
	/// Remembers that this mob turned the busy message on, so OnDestroy knows to turn it off.
	/// </summary>
	private bool isShowingBusy = false;

	protected override void Update()
	{
		// While in battle the base Update is skipped, so the mob neither patrols nor chases.
		if (inBattle == true) 
		{
			if ((lockToPosition.localPosition - transform.localPosition).sqrMagnitude < 0.1f){
				transform.localPosition = lockToPosition.localPosition;
			}
		} 
		else 
		{
			base.Update();

		}
	}
	
	protected override float SpeedModifier()
	{
		return (currentState == Mob.State.Alert) ? speed * chaseSpeedMultiplier : speed;
	}

	private void OnTriggerStay( Collider other )
	{
		// Only the object named "LocalPlayer" triggers entry; remote players are ignored here.
		if( other.gameObject.name != "LocalPlayer" )
		{
			return;
		}
		
		bool inTransaction = Requests.RequestManager.Instance.UserTransactionStack.HasTransactionInProgress;

		// The busy message is refreshed on every stay step, so it tracks a transaction that starts
		// or ends while the player stays in the trigger.
		if( inTransaction )
		{
			isShowingBusy = true;
			Requests.RequestManager.Instance.ShowBusyMessage( true );
		}
		else
		{
			isShowingBusy = false;
			Requests.RequestManager.Instance.ShowBusyMessage( false );
		}
		
		// Entry needs a loaded, non-repelling mob, no pending transaction, no transition in
		// progress and an unlocked local player; a mob already in battle is joined, any other
		// starts a new battle.
		if( IsLoaded && !inTransaction && !_repel && !Transition.TransitionManager.IsTransitioning && !ExplorableRoomLogic.instance.localPlayer.IsLocked)
		{
			if( !hasPlayerTriedToEnter )
			{
				hasPlayerTriedToEnter = true;
				
				if( inBattle )
				{
					JoinBattle();
				}
				else
				{
					ExplorableRoomLogic.instance.StartBattle(this, instanced);
					AR_AudioManager.Instance.PlayUIAudio("InitiateBattle");
				}
			}
		}
	}
	
	private void OnTriggerExit( Collider other )
	{
		if( other.gameObject.name != "LocalPlayer" )
		{
			return;
		}
		
		isShowingBusy = false;
		Requests.RequestManager.Instance.ShowBusyMessage( false );
		
		// The latch stays set if the player leaves during a transition, so entry is re-armed only
		// by an exit outside a transition.
		if( !Transition.TransitionManager.IsTransitioning )
		{
			hasPlayerTriedToEnter = false;
		}
	}
	
	private void OnDestroy()
	{
		// Clears the busy message only if this mob was the one showing it, so it is not left on
		// screen after the mob is destroyed.
		if( isShowingBusy ) 
		{
			isShowingBusy = false;   
			Requests.RequestManager.Instance.ShowBusyMessage( false );
		}
	}
	
	public void JoinBattle()
	{
		// A non-enterable battle is refused with a log line only; OnTriggerStay still sets its
		// latch, so the player must leave and re-enter to try again.
		if (isEnterable)
		{
			ExplorableRoomLogic.instance.JoinBattle(this);
			AR_AudioManager.Instance.PlayUIAudio("InitiateBattle");
			Debug.Log("[MOB] Entering \"" + Key + "\", battle room \"" + BattleRoomName + "\"");
		}
		else
		{
			Debug.Log("[MOB] Can't join \"" + Key + "\", not currently enterable");
		}
	}

	private bool inBattle = false;
	/// <summary>
	/// The setter refreshes visuals on change, but InitialiseWithDefinition writes the field
	/// directly, so visuals catch up only when UpdateFromXML then calls UpdateVisual.
	/// </summary>
	public bool InBattle
	{
		get { return inBattle; }
		set
		{
			if (inBattle != value)
			{
				inBattle = value;
				UpdateVisual();
			}
		}
	}
	
	private bool _inFakeBattle = false;
	/// <summary>
	/// Shows the battle visuals and blocks chasing like InBattle, but OnTriggerStay checks only
	/// inBattle, so touching a mob in a fake battle starts a new battle rather than joining one.
	/// </summary>
	public bool InFakeBattle
	{
		get { return _inFakeBattle; }
		set
		{
			if (_inFakeBattle != value)
			{
				_inFakeBattle = value;
				UpdateVisual();
			}
		}
	}
	
	private bool _repel = false;
	/// <summary>
	/// When set, it blocks both battle entry in OnTriggerStay and chasing in CanChase; the setter
	/// has no other effect.
	/// </summary>
	public bool Repel
	{
		get { return _repel; }
		set
		{
			_repel = value;
		}
	}

	private Transform lockToPosition;
	
	/// <summary>
	/// Creates the indicator only once, as a child at the mob's origin, and plays the battle cloud
	/// sound unless a scene transition is running.
	/// </summary>
	private void StartBattleMode()
	{
		if( battleIndicator == null )
		{
			GameObject go = Instantiate( Resources.Load("Prefabs/BattleIndicator") ) as GameObject;
			battleIndicator = go.GetComponent<BattleIndicator>();
			lockToPosition = transform;
			
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;

			if (!Transition.TransitionManager.IsTransitioning)
			{
				AR_AudioManager.Instance.RequestAndPlaySound("SND_General_BattleCloud", battleIndicator.transform);
			}
		}
	}
	
	/// <summary>
	/// Creates a child "Avatar" object whose VisualAvatar loads AvatarConfig, and hides any help
	/// signal left from the battle view.
	/// </summary>
	private void DisplayAvatar()
	{
		// Display avatar
		GameObject go = new GameObject("Avatar");
		avatar = go.AddComponent<VisualAvatar>();
		avatar.ChangeNpc(this.AvatarConfig);
		go.transform.parent = this.gameObject.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		
		HideHelpSignal();
	}

	/// <summary>
	/// Prop link stored by AttachToProp and handed on through ToMobData.
	/// </summary>
	private string _propPath = null;
	private string _stateOnWin = null;
	private string _stateOnLose = null;
	
	/// <summary>
	/// In a real or fake battle it removes the avatar, ensures the indicator and shows the
	/// crossed-out icon when not enterable; otherwise it restores the avatar and removes both
	/// battle visuals.
	/// </summary>
	public void UpdateVisual()
	{
		if( inBattle || _inFakeBattle )
		{
			if( avatar )
			{
				Destroy(avatar.gameObject);
			}
			
			StartBattleMode();
			
			if (isNotEnterableParent)
			{
				isNotEnterableParent.gameObject.SetActive(!isEnterable);
			}
		}
		else
		{
			if( avatar == null )
			{
				DisplayAvatar();
			}
			
			// Make sure to hide crossed out battle icon if battle state changed
			if (isNotEnterableParent) { isNotEnterableParent.gameObject.SetActive(false); }
			
			// Destroy battle indicator
			if( battleIndicator != null )
			{
				Destroy( battleIndicator.gameObject );
			}
		}
		
		// A help request is shown only for an enterable mob; otherwise the flag stays pending
		// until the next UpdateFromXML overwrites it.
		if (needToShowHelpSignal == true && isEnterable == true)
		{
			Debug.Log("[MOB] A player in \"" + Key + "\" is signalling for help");
			// Each request moves the deadline to five seconds ahead: a signal at 10 s hides at 15
			// s, and a second one at 12 s moves that to 17 s, so the earlier coroutine also keeps
			// running until 17 s.
			timeToHideHelpSignal = Time.time + 5.0f;
			StartCoroutine(ShowHelpSignalCoroutine());
			needToShowHelpSignal = false;
		}
	}

	private void HideHelpSignal()
	{
		if (helpSignalParent) { helpSignalParent.SetActive(false); }
	}

	private IEnumerator ShowHelpSignalCoroutine()
	{
		if (helpSignalParent) { helpSignalParent.SetActive(true); }
		while (timeToHideHelpSignal >= Time.time)
		{
			yield return null;
		}
		HideHelpSignal();
	}

	/// <summary>
	/// Builds only the chase range; unlike UpdateFromXML it creates no patrol or guard points.
	/// </summary>
	public void SpawnLocal()
	{
		// Mobs are already instantiated as components
		
		InitialiseFromMobComponent();
		
		_isLoaded = true;
	}
	
	public Battle.MobData ToMobData()
	{
		return new Battle.MobData(Name, Key, MobTypeKey, ExplorableRoomName, _propPath, _stateOnWin, _stateOnLose);
	}

	public void AttachToProp(string propPath, string stateOnWin, string stateOnLose)
	{
		_propPath = propPath;
		_stateOnWin = stateOnWin;
		_stateOnLose = stateOnLose;
	}

	/// <summary>
	/// A mob chases only with a visible avatar, an active object, no repel, no real or fake battle,
	/// and an unlocked local player.
	/// </summary>
	public bool CanChase()
	{
		return (avatar != null && gameObject.activeSelf && !Repel && !InFakeBattle && 
		        !InBattle && !ExplorableRoomLogic.instance.localPlayer.IsLocked);
	}

	/// <summary>
	/// Limits the alert animation to once every five seconds; e.g. after an alert at 20 s a new
	/// target at 23 s is followed at once, while one at 26 s plays the animation again.
	/// </summary>
	private float lastAlertTime = 0.0f;
	/// <summary>
	/// Latest requested target; the alert coroutine reads it after its wait, so a change made
	/// during the animation still takes effect.
	/// </summary>
	private BasePlayer newTarget = null;

	public void SetChaseTarget(BasePlayer target)
	{
		// Repeating the current non-null target is ignored, but null is always processed so the
		// mob is reset to Normal.
		if (target != null && newTarget == target) { return; }

		newTarget = target;

		if (target != null)
		{
			if ((Time.time - lastAlertTime) > 5.0f)
			{
				StartCoroutine(AlertAnimationCoroutine());
			}
			else
			{
				CurrentState = State.Alert;
				FollowTarget = target;
			}
		}
		else
		{
			CurrentState = State.Normal;
			FollowTarget = null;
		}
	}
	
	/// <summary>
	/// Stops the avatar and clears the patrol target, waits for a break animation or plays "Alert",
	/// then applies whatever target is pending at the end of the wait.
	/// </summary>
	private IEnumerator AlertAnimationCoroutine()
	{
		lastAlertTime = Time.time;
		
		StopAvatar();
		currentPatrolTarget = -1;
		
		if (doingBreakAnimation)
		{
			while (doingBreakAnimation)
			{
				yield return 0;
			}
		}
		else if (avatar.characterAnim != null){
			
			avatar.PlayAnimation( "Alert", false );
			yield return 0;
			// Read one frame after PlayAnimation, once the transition toward Alert has begun.
			AnimatorStateInfo state = avatar.characterAnim.animator.GetNextAnimatorStateInfo(0);
			// Waits the clip length plus 0.25 s with a floor of 0.5 s, e.g. a 1 s clip waits 1.25
			// s and a 0.1 s clip waits 0.5 s.
			yield return new WaitForSeconds(Mathf.Max(0.5f, state.length + 0.25f));
		}

		// If no target arrived during the wait, patrol restarts from the nearest point rather than
		// the one cleared above.
		if (FollowTarget == null && newTarget == null)
		{
			ContinuePatrolFromNearestPoint();
		}
		
		if (newTarget != null)
		{
			CurrentState = State.Alert;
		}
		else
		{
			CurrentState = State.Normal;
		}
		
		FollowTarget = newTarget;
	}

	private void InitialiseFromMobComponent()
	{
		InitialiseChase();
	}
	
	/// <summary>
	/// Adds a child "ChaseRange" object whose MobChaseRange builds its own trigger sized by
	/// chaseRadius; UpdateFromXML calls this only on the first load.
	/// </summary>
	private void InitialiseChase()
	{
		GameObject chaseRadiusGO = null;
		if (chaseRadius > 0)
		{
			chaseRadiusGO = new GameObject("ChaseRange");
			MobChaseRange mcr = chaseRadiusGO.AddComponent<MobChaseRange>();
			if (mcr)
			{
				mcr.Initialise(this);
			}
		}
	}
	
	/// <summary>
	/// Returns a mob from the prefab with no definition applied; InitialiseWithXml or UpdateFromXML
	/// must follow.
	/// </summary>
	public static Mob AddUnitialisedToScene()
	{
		GameObject go = Instantiate(Resources.Load(Mob.MobPrefabResourcesPath)) as GameObject;
		return go.GetComponent<Mob>();
	}

	/// <summary>
	/// Reparents the mob, applies its definition as a first load, including its trans node, and
	/// names the object after Key.
	/// </summary>
	public static Mob InitialiseWithXml(Transform newParent, GameObject mobGO, XMLNode mobNode)
	{
		Mob m = mobGO.GetComponent<Mob>();
		m.transform.parent = newParent;
		m.InitialiseWithDefinition(mobNode, true);
		m.name = m.Key;

		return m;
	}

	/// <summary>
	/// Makes one child transform per trans node under the patrol node, named StartPoint, Point1 and
	/// so on, and EndPoint for the last; three nodes give StartPoint, Point1, EndPoint, and one
	/// node gives StartPoint only.
	/// </summary>
	public void GenerateDefinitionPatrolPoints(GameObject mobGO, XMLNode mobMode)
	{
		XMLNode patrolNode = mobMode.GetFirstNodeOfType("patrol");
		if (patrolNode == null) { return; }
		
		List<XMLNode> list = patrolNode.GetNodesOfType("trans");
		patrolPoints = new Transform[list.Count];
		
		for( int i = 0 ; i < list.Count ; ++i )
		{
			XMLNode pointNode = list[i];
			GameObject go = new GameObject();
			go.name = (i == 0) ? "StartPoint" : (i == (list.Count - 1)) ? "EndPoint" : "Point" + i;
			
			GameObjectUtil.XMLToTrans(pointNode, go.transform);
			go.transform.parent = mobGO.transform;
			patrolPoints[i] = go.transform;
		}
	}

	/// <summary>
	/// Numeric attributes keep their current values when missing, while inBattle defaults to false
	/// and PossibleMobTypeKeys is rebuilt on every call.
	/// </summary>
	void InitialiseWithDefinition(XMLNode node, bool isFirstInitialisation)
	{
		if (node == null) { return; }
		
		Key = node.GetString("key");
		Name = node.GetString("name");
		speed = (float)node.GetDouble("speed", speed);
		respawnTimeMin = node.GetInteger("spawnMin", respawnTimeMin);
		respawnTimeMax = node.GetInteger("spawnMax", respawnTimeMax);
		inBattle = node.GetBoolean("inBattle", false);

		MobTypeKey = node.GetString("typeKey");

		colliderRadius = (float)node.GetDouble("colliderRadius", colliderRadius);
		if (collider && (collider as SphereCollider))
		{
			(collider as SphereCollider).radius = colliderRadius;
		}
		chaseRadius = (float)node.GetDouble("chaseRadius", chaseRadius);
		giveUpRadius = (float)node.GetDouble("giveUpRadius", giveUpRadius);
		chaseSpeedMultiplier = (float)node.GetDouble("chaseSpeed", chaseSpeedMultiplier);

		AvatarConfig = node.GetTextNode( "avatar" );

		PossibleMobTypeKeys= new List<string>();
		foreach(XMLNode posTypeNode in node.GetNodesOfType("posType"))
		{
			string posType = posTypeNode.GetString("key");
			PossibleMobTypeKeys.Add(posType);
		}

		// The definition's trans node moves the mob only on the first load, so later updates never
		// teleport it.
		if (isFirstInitialisation)
		{
			// Pull out trans node for definition
			TransNode = node.GetFirstNodeOfType("trans");
			if (gameObject != null && TransNode != null)
			{
				GameObjectUtil.XMLToTrans(TransNode, this.gameObject.transform);
			}
		}
	}
	
	/// <summary>
	/// Called on each update from XML; the first call, before the mob is loaded, also builds the
	/// chase range and patrol or guard points, while later calls only refresh fields and the help
	/// and enterable flags.
	/// </summary>
	public void UpdateFromXML(XMLNode node)
	{
		InitialiseWithDefinition(node, (_isLoaded == false));
		
		// Update transitory node data
		needToShowHelpSignal = node.GetBoolean("help", false);
		isEnterable = node.GetBoolean("enterable", true);
		
		// Things we can set just once since they won't change, regardless of battle state
		if (_isLoaded == false)
		{
			InitialiseChase();
			XMLNode patrolNode = node.GetFirstNodeOfType("patrol");
			
			if (patrolNode != null)
			{
				// Pathfind from start position to patrol route
				Vector3 startPosition = this.gameObject.transform.position;
				
				if (ExplorableRoomLogic.instance.ActiveRoom != null)
				{
					// When the room has a spawn point for this start position, the mob is placed
					// there and a path is requested back to the start.
					Transform spawnPoint = ExplorableRoomLogic.instance.ActiveRoom.GetMobSpawnPoint(startPosition);
					if (spawnPoint != null)
					{
						// Move mob to provided spawn point, pathfind and position at end of path
						pathfindOnStart = false;
						transform.position = spawnPoint.position;
						transform.rotation = spawnPoint.rotation;
						Pathfinding.Path p = Pathfinding.ABPath.Construct(startPosition, transform.position, delegate (Pathfinding.Path result)
						{
							if (result != null)
							{
								Pathfinding.ABPath path = result as Pathfinding.ABPath;
								
								if (path != null && path.error == false)
								{
									List<Vector3> vector = path.vectorPath;
									if (vector.Count > 1)
									{
										// Aims 0.5 units short of the path end along its last
										// segment, e.g. last points (0,0,0) and (0,0,4) give
										// (0,0,3.5); a path needs at least two points.
										targetPosition = (vector[vector.Count-1] - (vector[vector.Count-1] - vector[vector.Count-2]).normalized * 0.5f);
										currentPatrolTarget = -2;
									}
								}
							}
						});
						AstarPath.StartPath(p);
					}
				}
				int pointCount = patrolNode.GetNodesOfType("trans").Count;
				patrolPoints = new Transform[pointCount];
				
				// Patrol points hang under a "<Key>Path" object beside the mob, not under it, so
				// they stay fixed while the mob moves; Key "m1" gives "m1Path".
				GameObject pointParent = new GameObject();
				pointParent.name = this.Key + "Path";
				pointParent.transform.parent = this.gameObject.transform.parent;
				pointParent.transform.position = this.gameObject.transform.position;
				
				pointCount = 0;
				foreach (XMLNode transNode in patrolNode.GetNodesOfType("trans") )
				{
					GameObject go = new GameObject();
					GameObjectUtil.XMLToTrans(transNode, go.transform);
					go.transform.parent = pointParent.transform;
					patrolPoints[pointCount] = go.transform;
					pointCount++;
				}
			}
			else if (TransNode != null) // Didn't provide patrol points, create fixed mob with position used as guard point
			{
				GameObject go = new GameObject();
				GameObjectUtil.XMLToTrans(TransNode, go.transform);
				go.name = this.Key + "Guard";
				guardPoint = go.transform;
			}
		}
		
		// Set before UpdateVisual so later calls take the update-only branch.
		_isLoaded = true;
		UpdateVisual();
	}

	/// <summary>
	/// Mirrors the attribute names read by InitialiseWithDefinition, so output can be fed back
	/// through UpdateFromXML.
	/// </summary>
	public XMLNode ToXML()
	{
		XMLNode mobNode = new XMLNode();
		mobNode.ElementName = MobNodeName;
		mobNode.SetAttribute("key", Key);
		mobNode.SetAttribute("name", Name);
		mobNode.SetAttribute("speed", speed.ToString());
		mobNode.SetAttribute("spawnMin", respawnTimeMin.ToString());
		mobNode.SetAttribute("spawnMax", respawnTimeMax.ToString());
		mobNode.SetAttribute("inBattle", InBattle.ToString());
		mobNode.AddTextNode( "avatar", AvatarConfig );
		
		mobNode.SetAttribute("typeKey", MobTypeKey);

		foreach(string posType in PossibleMobTypeKeys)
		{
			XMLNode codeNode = new XMLNode("posType");
			codeNode.SetAttribute("key", posType);
			mobNode.AddNode(codeNode);
		}

		if (gameObject != null)
		{
			// A guard mob writes its guard point in place of its own transform, so its stored
			// position is the defined spot and not wherever it wandered.
			if (guardPoint != null)
			{
				mobNode.AddNode(GameObjectUtil.TransformToXML(guardPoint, true, true, true));
			}
			else
			{
				mobNode.AddNode(GameObjectUtil.TransformToXML(this.gameObject.transform, true, true, true));
			}
		}
		
		if (patrolPoints.Length > 0)
		{
			XMLNode patrolNode = new XMLNode("patrol");
			foreach(Transform t in patrolPoints)
			{
				XMLNode transformNode = GameObjectUtil.TransformToXML(t, true, true, true);
				patrolNode.AddNode(transformNode);
			}
			mobNode.AddNode(patrolNode);
		}

		mobNode.SetAttribute("colliderRadius", colliderRadius.ToString());
		mobNode.SetAttribute("chaseRadius", chaseRadius.ToString());
		mobNode.SetAttribute("giveUpRadius", giveUpRadius.ToString());
		mobNode.SetAttribute("chaseSpeed", chaseSpeedMultiplier.ToString());
		
		return mobNode;
	}

	/// <summary>
	/// Draws the mob in blue, the first patrol point in red, the rest in grey, and white lines
	/// joining the points in order.
	/// </summary>
	public void OnDrawGizmos()
	{ 
		if (drawGizmos)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(transform.position, 0.2f);
	
			if (patrolPoints.Length > 0)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(patrolPoints[0].position, 0.2f);
				
				Vector3 total = patrolPoints[0].position;
				
				for( int i = 1 ; i < patrolPoints.Length ; ++i )
				{
					Gizmos.color = Color.grey;
					Gizmos.DrawSphere(patrolPoints[i].position, 0.2f);
					Gizmos.color = Color.white;
					Gizmos.DrawLine(patrolPoints[i - 1].position, patrolPoints[i].position);
					total += patrolPoints[i].position;
				}
				total /= patrolPoints.Length;
			}
		}
	}
}

/// <summary>
/// Sits on a trigger sphere of the mob's chaseRadius and records the local and remote players
/// inside it. While the mob follows someone, Update drops the target once it is out of range or the
/// mob can no longer chase. Otherwise it retargets to the nearest recorded player every two
/// seconds.
/// </summary>
public class MobChaseRange : MonoBehaviour
{
	private Mob mob = null;
	/// <summary>
	/// Time.time of the last retarget attempt, used for the two-second spacing.
	/// </summary>
	private float lastTargetCheck = 0.0f;
	
	/// <summary>
	/// Filled only in OnTriggerEnter and emptied in OnTriggerExit.
	/// </summary>
	private List<BasePlayer> playersInRange = new List<BasePlayer>();
	
	public void Initialise(Mob mob)
	{
		this.mob = mob;
		
		SphereCollider sc = gameObject.AddComponent<SphereCollider>();
		sc.radius = mob.chaseRadius;
		sc.isTrigger = true;
		
		transform.parent = mob.transform;
		transform.localPosition = Vector3.zero;
		
		// The Ignore Raycast layer keeps this large trigger from blocking raycasts.
		gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
	}
	
	private void Update()
	{
		if (mob == null) { return; }

		if (mob.FollowTarget != null)
		{
			if ((Vector3.Distance(mob.FollowTarget.position, transform.position) > Mathf.Max(mob.chaseRadius, mob.giveUpRadius)) || 
			    mob.CanChase() == false)
			{
				mob.SetChaseTarget(null);
			}
		}
		else if (Time.time - lastTargetCheck > 2.0f)
		{
			lastTargetCheck = Time.time;
			SetNewFollowFromPlayersInRange();
		}
	}
	
	private void SetNewFollowFromPlayersInRange()
	{
		// Needs players in range, the mob's position within chaseRadius of this object, and a mob
		// able to chase; otherwise the target is cleared.
		if ((playersInRange.Count > 0) &&
		    Vector3.Distance(mob.position, transform.position) < mob.chaseRadius &&
		    mob.CanChase())
		{
			BasePlayer setTarget = playersInRange[0];
			
			for (int i = 1; i < playersInRange.Count; ++i)
			{
				// Keeps the nearest player by squared distance; on a tie the earlier entry stays.
				if ((mob.position - setTarget.position).sqrMagnitude > (mob.position - playersInRange[i].position).sqrMagnitude)
				{
					setTarget = playersInRange[i];
				}
			}
			
			mob.SetChaseTarget(setTarget);
		}
		else
		{
			mob.SetChaseTarget(null);
		}
	}

	private void OnTriggerEnter( Collider other )
	{
		// Players entering while the mob already follows someone are not recorded, so they count
		// only after leaving and re-entering.
		if (mob == null || mob.gameObject.activeSelf == false || mob.FollowTarget != null) { return; }
		
		BasePlayer player = other.GetComponent<BasePlayer>();
		if (player)
		{
			if (player is LocalPlayer || player is RemotePlayer)
			{
				if (!playersInRange.Contains(player))
				{
					playersInRange.Add(player);

					if (mob.FollowTarget == null && mob.CanChase() && Vector3.Distance(mob.position, transform.position) < mob.chaseRadius)
					{
						mob.SetChaseTarget(player);
					}
				}
			}
		}
	}
	
	private void OnTriggerExit( Collider other )
	{
		// Any BasePlayer is removed, whatever its kind; Remove does nothing for one never
		// recorded.
		BasePlayer player = other.GetComponent<BasePlayer>();
		if (player)
		{
			playersInRange.Remove(player);
		}
	}
}
