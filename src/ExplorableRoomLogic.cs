/*
 * Runs an explorable multiplayer room scene. InitialiseCoroutine builds it in a fixed order: nav
 * mesh collider, prop bundles, render settings, local player, UI, rules and props, SmartFox user
 * variables, mobs, remote players, quest check, avatar download and camera. It reports progress
 * through fixed checkpoints from 0 to 1. Initialised is set partway through that sequence and
 * gates Update, most server event handlers, remote player spawning and the deferred prop
 * coroutines. Props, mobs and remote players live in dictionaries keyed by prop key, room variable
 * name and user name, which spawning, lookup and the SmartFox handlers all share. StartBattle and
 * JoinBattle hand the player off to TransitionManager.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

using Item;

using Bundles;
using QuestSystem;
using Transition;
using InteractionSystem.Manager;
using InteractionSystem.Manager.Rules;
using InteractionSystem.Triggers;

using System.IO;
using Xml;

public class ExplorableRoomLogic : MonoBehaviour, IRoom {

	/// <summary>
	/// Checkpoints passed to onProgressChange during InitialiseCoroutine. Some stages interpolate
	/// between two of them; for example, prop bundle loading maps its own 0..1 onto 0.1..0.6.
	/// </summary>
	private const float NavMeshSpawnedProgress = 0.1f;
	private const float PropsLoadedProgress = 0.6f;
	private const float PlayerInitialisedProgress = 0.8f;
	private const float PropsInitialisedProgress = 0.85f;
    private const float QuestsCheckedProgress = 0.9f;
    private const float LocalPlayerReadyProgress = 1f;

	public delegate void OnBattle();

	private bool _instance = false;

	private SFSRoom room;

	public string musicID;
	public LocalPlayer localPlayer;
	public AvatarListenerAdjustment listener;

    [HideInInspector]
    public Transform listenerParentOverride;

	public RoomTerrain roomTerrain;
	public ExplorableRoomCamera playerCamera;

	/// <summary>
	/// Remote player components keyed by SmartFox user name. SpawnRemotePlayer replaces an existing
	/// non-null entry, and RemoveRemotePlayer destroys the entry and removes it.
	/// </summary>
	private Dictionary<string,RemotePlayer> remotePlayers = new Dictionary<string, RemotePlayer>();

	/// <summary>
	/// Mob GameObjects keyed by the room variable name, starting with "mob", that describes them.
	/// They are parented under mobRootTrans.
	/// </summary>
	private Dictionary<string, GameObject> mobs = new Dictionary<string, GameObject>();
	private Transform mobRootTrans;

	/// <summary>
	/// Spawned props keyed by propKey. SpawnProp, ActivateProp, DeactivateProp, FindProp and
	/// ProcessPropSignal all share this dictionary, and InitialiseCoroutine replaces it with an
	/// empty one before spawning.
	/// </summary>
	private Dictionary<string, Prop> props = new Dictionary<string, Prop>();

	private ExplorableRoomLoader configLoader;

	protected Mesh navMesh;
	protected MeshCollider navMeshCollider;

    public RoomFogController fogController;

	private Transform rootProp;
	public OnBattle  onBattle;

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy; OnUserChat reaches the local player through it.
	/// </summary>
	public static ExplorableRoomLogic instance = null;
	public bool SupressSideQuests { get; private set; }
	public RoomDefinition ActiveRoom	{ get; private set; }
	public string RoomConfigKey				{ get; private set; }
	public string ServerRoomName			{ get; private set; }
	public string SpawnPoint				{ get; private set; }
    public bool IsInstance					{ get; private set; }
	public Dictionary<string, GameObject> Mobs				{ get { return mobs; } }
	public bool Initialised					{ get; private set; }
	/// <summary>
	/// InitialiseCoroutine sets Initialised once mobs are created, before remote players spawn and
	/// before quests and the avatar are ready.
	/// </summary>
	public bool IsReady						{ get { return Initialised; } }


	/// <summary>
	/// A null argument returns every stored value, including nulls. Otherwise only non-null props
	/// whose prefabName matches one of the given types are returned. Calling with no arguments
	/// passes an empty array rather than null, so the result is empty.
	/// </summary>
	public List<Prop> GetAllProps (params string[] includeOnlyTheseTypes)
	{
		var propsToReturn = new List<Prop>();
		if (includeOnlyTheseTypes == null) {
			propsToReturn.AddRange(props.Values);
		}
		else {
			foreach (var currTypeProp in props) {
				if (currTypeProp.Value == null) {
					continue;
				}

				var hasRequestedType = includeOnlyTheseTypes.Contains(currTypeProp.Value.prefabName);
				if (hasRequestedType) {
					propsToReturn.Add(currTypeProp.Value);
				}
			}
		}
		return propsToReturn;
	}

	void Awake ()
	{	
		instance = this;
        // When no RoomFogController exists among the children, only a log line is written and
        // fogController stays null.
        fogController = gameObject.GetComponentInChildren<RoomFogController>();

        if (!fogController) {
            Debug.Log("[FOG] Added Fog Controller with default values");
        }
	}

	void OnDestroy ()
	{
		// Clearing Initialised here stops any still-running coroutines that poll it from
		// proceeding.
		instance = null;
		Initialised = false;

		if (navMesh) {
			Destroy(navMesh);
		}
	}

	/// <summary>
	/// Must run to completion before the room is usable. onProgressChange is invoked without a null
	/// check, so callers must supply it. The coroutine stops early without setting Initialised when
	/// roomDefinition is null or SmartFox has no last joined room.
	/// </summary>
	public IEnumerator InitialiseCoroutine (ExplorableRoomTransitionData data, ExplorableRoomLoader configLoader, RoomDefinition roomDefinition, Action<float> onProgressChange)
	{
        var startTime = Time.time;
        onProgressChange(0f);
		this.configLoader = configLoader;
		SpawnPoint = data.SpawnPointKey;
		RoomConfigKey = data.RoomConfigKey;
		ServerRoomName = data.ServerRoomName;
        IsInstance = data.IsInstance;
		SupressSideQuests = data.IsInstance;

        musicID = this.configLoader.MusicID;

		ActiveRoom = roomDefinition;

		if (ActiveRoom == null) {
			Debug.LogError("NO ACTIVE ROOM CONNECTED!");
			yield break;
		}

        Log.TrackInfo($"[{GetType().Name}] Spawning nav mesh");
        // A child MeshCollider over the room's navmesh, which RayCastNavmesh casts against.
        var go = new GameObject("navMeshRaycaster");
        go.transform.parent = transform;
        navMeshCollider = go.AddComponent<MeshCollider>();
        navMeshCollider.sharedMesh = roomDefinition.navmesh;
        yield return 0;

        onProgressChange(NavMeshSpawnedProgress);

        // Load props and their bundles.
        List<XMLNode> nodes = null;
		Log.TrackInfo($"[{GetType().Name}] Loading props");
		nodes = configLoader.config.GetNodesOfType("prop");
		// The nested coroutine is stepped by hand through MoveNext, so its yields pass through
		// this coroutine. Its progress p maps to 0.1 + p*0.5, so p=1 lands exactly on
		// PropsLoadedProgress (0.6).
		var loadPropsCoroutine = LoadPropBundles(nodes, (progress) => onProgressChange(NavMeshSpawnedProgress + (progress * 0.5f)));
		while (loadPropsCoroutine.MoveNext()) {
			yield return loadPropsCoroutine.Current;
		}
		onProgressChange(PropsLoadedProgress);

        // Apply rendering settings (fog, skybox, ...).
        Log.TrackInfo($"[{GetType().Name}] Applying render settings");
        var renderSettings = FindObjectOfType<RenderSettingsDef>();
		if (renderSettings) {
			renderSettings.ApplyRenderSettings();
		}
		else {
			Debug.LogError($"[{GetType().Name}] No render settings found for {RoomKey}");
		}
		
        // Spawn player.
		Log.TrackInfo($"[{GetType().Name}] Initialising local player");
		SpawnLocalPlayer(SpawnPoint, data.SpawnPosition);
		// SpawnLocalPlayer instantiates synchronously; this loop waits until GameCore has
		// PlayerAvatarConfig before continuing.
		while (GameCore.Instance.PlayerAvatarConfig == null) {
			yield return null;
		}
		onProgressChange(PlayerInitialisedProgress);
		

        // Setup UI.
		Log.TrackInfo($"[{GetType().Name}] Initialising UI");
		bool waitingForUI = true;
		// The UI coroutine reports completion only through its callback, so a flag is polled each
		// frame.
		StartCoroutine(UIGamePanelManager.InstantiateUICoroutine(true, () => {
			waitingForUI = false;
		}));
		while (waitingForUI) {
			yield return null;
		}
		UICamera.fallThrough = localPlayer.gameObject;
		
		

        // Configure rules and spawn props.
		Log.TrackInfo($"[{GetType().Name}] Initialising props");
		// Order matters here. Manager rules are rebuilt first, then user rule XML adjusts them,
		// then SpawnProps registers props with those rules through AddPropToRule. rootProp must
		// exist before SpawnProps because props are parented under it.
		LoadPropManagerRules(configLoader.config.GetFirstNodeOfType("rules"));
		LoadUserRules(configLoader.userConfig.GetNodesOfType("rule"));
		rootProp = (new GameObject("DynamicProps")).transform;
		props = new Dictionary<string, Prop>();
		InteractionSystem.Manager.PropManager.Instance.ClearDialogue();
		SpawnProps(nodes);
		onProgressChange(PropsInitialisedProgress);
		

        // Send player data.
		Log.TrackInfo($"[{GetType().Name}] Checking last joined SFS room");
		room = (SFSRoom)GameCore.Instance.SmartFox.LastJoinedRoom;
		if (room == null) {
			Debug.LogError($"[{GetType().Name}] No last joined SFS room!");
			yield break;
		}

		Log.TrackInfo($"[{GetType().Name}] Sending local user variables");
		// Publishes the spawn position and yaw as doubles, with spawnPointSet true and battling
		// false. Other clients spawn this player only once spawnPointSet is true; see the loop
		// below and OnUserVariableUpdate.
		var userVariables = new List<UserVariable>();
		userVariables.Add(new SFSUserVariable("x", (double)localPlayer.transform.position.x));
		userVariables.Add(new SFSUserVariable("y", (double)localPlayer.transform.position.y));
		userVariables.Add(new SFSUserVariable("z", (double)localPlayer.transform.position.z));
		userVariables.Add(new SFSUserVariable("rot", (double)localPlayer.transform.rotation.eulerAngles.y));
		userVariables.Add(new SFSUserVariable("spawnPointSet", true));
		userVariables.Add(new SFSUserVariable("battling", false));
		GameCore.Instance.SendUserVariablesUpdate(new SetUserVariablesRequest(userVariables));


        //Spawn Mobs
        Log.TrackInfo($"[{GetType().Name}] Initialising mobs from room variables");
        mobRootTrans = (new GameObject("Mobs")).transform;
		// Variables whose name starts with "mob" create mobs through UpdateMobFromVar. Variables
		// starting with "battle" are only logged.
		foreach (RoomVariable r in room.GetVariables()) {
			if (r.Name.StartsWith("battle")) {
				Debug.Log("BATTLE ROOM VARIABLE: " + r.GetStringValue());
				Debug.LogError("These battles deprecated");
			}
			if (r.Name.StartsWith("mob")) {
				Debug.Log("MOB ROOM VARIABLE: " + r.GetStringValue());
				UpdateMobFromVar(r.Name);
			}
		}

        // Must be set before the remote player loop, because SpawnRemotePlayer returns without
        // doing anything while Initialised is false.
        Initialised = true;
		
		
		// Spawn remote players.
		Log.TrackInfo($"[{GetType().Name}] Spawning remote players");
		foreach (var user in room.UserList) {
			// Only other users who have set spawnPointSet are spawned. The position defaults to
			// (0,1,0) unless all of x, y and z are present, and the yaw defaults to 0. Users
			// already battling are spawned but hidden along with their label.
			if (user != GameCore.Instance.LocalUser && user.ContainsVariable("spawnPointSet") && user.GetVariable("spawnPointSet").GetBoolValue()) {
				var pos = new Vector3(0f, 1f, 0f);
				if (user.ContainsVariable("x") && user.ContainsVariable("y") && user.ContainsVariable("z")) {
					pos.x = (float)user.GetVariable("x").GetDoubleValue();
					pos.y = (float)user.GetVariable("y").GetDoubleValue();
					pos.z = (float)user.GetVariable("z").GetDoubleValue();
				}
				var rotAngle = 0f;
				if (user.ContainsVariable("rot")) {
					rotAngle = (float)user.GetVariable("rot").GetDoubleValue();
				}
				SpawnRemotePlayer((SFSUser)user, pos, Quaternion.Euler(0f, rotAngle, 0f));

				if (user.GetVariable("battling").GetBoolValue()) {
					if (remotePlayers[user.Name].playerLabel != null) {
						remotePlayers[user.Name].playerLabel.gameObject.SetActive(false);
					}
					remotePlayers[user.Name].gameObject.SetActive(false);
				}
			}
		}

		
		Log.TrackInfo($"[{GetType().Name}] Waiting for prop initialisation");
		float percentPropsInitialised;
		// Progress maps onto 0.8..0.85. For example, with 3 of 4 props initialised it reports 0.8
		// + 0.75*0.05 = 0.8375.
		while (!ArePropsInitialised(props, out percentPropsInitialised)) {
			onProgressChange(PlayerInitialisedProgress + (percentPropsInitialised * (PropsInitialisedProgress - PlayerInitialisedProgress)));
			yield return null;
		}

		
		bool waitingForQuests = true;

		Log.TrackInfo($"[{GetType().Name}] Starting quest check");
        // Raises a RoomEntered quest event keyed by RoomConfigKey, then waits for the asynchronous
        // quest check callback.
        var qe = new QuestEvent("RoomEntered", null);
        qe.Key = RoomConfigKey;
        QuestManager.Instance.ProcessEvent(qe);
    
        QuestManager.Instance.CheckQuestsAsync(()=>{
            waitingForQuests = false;
        });

		Log.TrackInfo($"[{GetType().Name}] Wating for quest check");
		while (waitingForQuests) {
			yield return null;
		}
        onProgressChange(QuestsCheckedProgress);


		Log.TrackInfo($"[{GetType().Name}] Waiting for local player avatar");
        // Avatar download progress maps onto 0.9..1.0; for example, 0.5 reports 0.95. The
        // subscription is removed once the avatar is Ready, so later downloads stop reporting into
        // this loader.
        Action<float> onLocalAvatarProgressChange = (progress) => {
            onProgressChange(QuestsCheckedProgress + (progress * (LocalPlayerReadyProgress - QuestsCheckedProgress)));
        };
        localPlayer.avatar.OnPcDownloadProgressChange.Subscribe(onLocalAvatarProgressChange);
		while (!localPlayer.avatar.Ready) {
			yield return null;
		}
        localPlayer.avatar.OnPcDownloadProgressChange.Unsubscribe(onLocalAvatarProgressChange);
        onProgressChange(LocalPlayerReadyProgress);
    
        
        // Hack to stop other player synchronisation cutting up the first position send.
        yield return null;
		
		
		// Wait for camera to initialise.
		yield return StartCoroutine(playerCamera.InitialiseCoroutine());
		
		
		// Set up sound triggered depending on where the AvatarListenerAdjustment is located
		listener = GameObject.FindObjectOfType<AvatarListenerAdjustment>();
		// Update repeats this lookup each frame and keeps the result. This check only creates the
		// listener when none exists.
		if (listener == null) {
			AvatarListenerAdjustment.Create();
		}


		// Open Level Up, if available
		if (StatsManager.Instance.WantsToLevelUp()) {
			// Runs as a separate coroutine and is not awaited, so initialisation finishes before
			// the level-up display.
			StartCoroutine(ShowLevelUpOnLoadCoroutine());
		}

		// Show first character quest available
		 QuestManager.Instance.OfferCharacterSidequest(true);
	}

	/// <summary>
	/// Relies on configLoader and rootProp having been set by InitialiseCoroutine. Quest props go
	/// into the same props dictionary, so a key already present is rejected by SpawnProp.
	/// onComplete may be null.
	/// </summary>
	public void LoadQuestPropsAsync (string questKey, Action onComplete)
	{
		StartCoroutine(LoadQuestPropsCoroutine(questKey, onComplete));
	}

	private IEnumerator LoadQuestPropsCoroutine (string questKey, Action onComplete)
	{
		configLoader.LoadRoomQuest(questKey);
		while (!configLoader.IsQuestLoaded) {
			yield return 0;
		}
		
		// Bundles are downloaded without progress reporting before SpawnProps, because SpawnProp
		// reads the assets synchronously.
		List<XMLNode> nodes = configLoader.questConfig.GetNodesOfType("prop");

		yield return StartCoroutine(LoadPropBundles(nodes));

		SpawnProps(nodes);

		if (onComplete != null) {
			onComplete();
		}
	}

	/// <summary>
	/// Deduplicates bundle keys through a HashSet, so the order of the returned list is not tied to
	/// the node order. A null node list gives an empty list, and prefab names that produce no key
	/// are dropped.
	/// </summary>
	private static List<BundleKey> ToBundleKeyList (List<XMLNode> nodes)
	{
		var bundleKeySet = new HashSet<BundleKey>();
		if (nodes != null) {
			foreach (var node in nodes) {
				var key = Prop.CreateBundleKey(node.GetString("prefab"));
				if (key != null) {
					bundleKeySet.Add(key);
				}
			}
		}
		return bundleKeySet.ToList();
	}

	/// <summary>
	/// Starts downloads in batches of at most 25 keys. It polls each frame until every key in the
	/// batch that is downloaded or downloading has finished; a key in neither state is skipped and
	/// does not hold the batch back. onProgressChange receives 0 at the start and 1 at the end.
	/// </summary>
	private IEnumerator LoadPropBundles (List<XMLNode> nodes, Action<float> onProgressChange = null)
	{
		// Get props.
		if (onProgressChange != null) {
			onProgressChange(0);
		}

		var propBundleKeys = ToBundleKeyList(nodes);
		Debug.Log("[ExrLogic] Loading " + propBundleKeys.Count + " unique prop bundle(s)");

		// Do max of 25 bundles.
		var propLists = new List<IList<BundleKey>>();
		var index = 0;
		// Splits the keys into ranges; for example, 60 keys give GetRange(0,25), (25,25) and
		// (50,10).
		while (index < propBundleKeys.Count) {
			propLists.Add(propBundleKeys.GetRange(index, Math.Min(25, propBundleKeys.Count - index)));
			index += 25;
		}

		var numLoaded = 0f;
		var completeProgress = 0f;
		foreach (var propList in propLists) {
			foreach (var propBundleKey in propList) {
				BundleManager.Instance.StartDownload(propBundleKey, Requests.RequestType.RoomPropBundle);
			}

			var loaded = false;
			while (!loaded) {
				yield return null;

				loaded = true;
				var numInProgress = (float)0;
				var downloadingProgress = (float)0;

				foreach (var propBundleKey in propList) {
					if (!BundleManager.Instance.IsAssetDownloadedOrDownloading(propBundleKey)) {
						continue;
					}

					if (!BundleManager.Instance.IsAssetDownloaded(propBundleKey)) {
						loaded = false;
					}

					numInProgress++;
					downloadingProgress += BundleManager.Instance.GetDownloadProgress(propBundleKey);
				}

				// The sum is divided by the total key count, not the batch size, so a batch
				// contributes only its share. For example, 25 keys at 50% out of 60 gives 12.5/60
				// ≈ 0.21 on top of completeProgress.
				downloadingProgress /= propBundleKeys.Count;
				if (onProgressChange != null) {
					// Complete progress from the previously downloaded proplists plus the current download progress.
					onProgressChange(completeProgress + downloadingProgress);
				}
			}

			// For 10 keys there is one batch, numLoaded becomes 10 and completeProgress becomes 1.
			numLoaded += Mathf.Min(propBundleKeys.Count, 25);
			completeProgress = numLoaded / propBundleKeys.Count;
		}

		if (onProgressChange != null) {
			onProgressChange(1);
		}
	}

	/// <summary>
	/// Nodes with isActive set false are skipped; the attribute defaults to true. The prefab name
	/// of every successful spawn, duplicates included, is passed to LoadPropDefnitions.
	/// </summary>
	private void SpawnProps (List<XMLNode> nodes)
	{
		var loadPropList = new List<string>();
		foreach (var node in nodes) {

			bool spawnProp = node.GetBoolean("isActive", true);
			if(!spawnProp){
				continue;
			}

			var propType = node.GetString("prefab");
			var success = SpawnProp(node, propType);
			if (success) {
				loadPropList.Add(propType);
			}
			else {
				Debug.LogError("[ExrLogic] Serious: Failed to spawn active prop " + propType);
			}
		}

		configLoader.LoadPropDefnitions(loadPropList);
	}
	/// <summary>
	/// Returns false when there is no bundle key, when the config key is already spawned, when the
	/// bundle has no GameObject, when no Prop is produced, or when any exception is thrown (it is
	/// logged). The prefab is read with GetSingleAsset, which is why both callers run
	/// LoadPropBundles first.
	/// </summary>
	private bool SpawnProp (XMLNode node, string propType)
	{
		try {

            // Get the prefab for this node type.
			var bundleKey = Prop.CreateBundleKey(propType);
			if (bundleKey == null) {
				return false;
			}

			// Checks the key from the XML node before instantiating anything, so a known duplicate
			// costs no instantiation.
			if (props.ContainsKey(node.GetString("key"))) {
				Debug.LogError("[ExrLogic] Not spawning " + propType + " before loading it, prop instance with key + \"" + node.GetString("key") + "\" already exists");
				return false;
			}

			var prefab = BundleManager.Instance.GetSingleAsset<GameObject>(bundleKey);
            if (prefab == null) {
                Debug.LogError("[ExrLogic] Not spawning " + propType + ", bundle did not contain a GameObject");
				return false;
            }

			// Clone the config node for this prop to put in the prop
			var prop = Prop.InitialiseWithUserXml(rootProp, prefab, node, RoomConfigKey);
			if (prop == null) {
                Debug.LogError("[ExrLogic] Not spawning " + propType + ", bundle did not contain an initialisable Prop");
				return false;
			}

			// This can happen if 2 props are loading async together
			if (props.ContainsKey(prop.propKey)) {
				Debug.LogError("[ExrLogic] Not spawning " + propType + " after loading it, prop instance with key + \"" + prop.propKey + "\" already exists");
				return true;
			}

			// Add it to the prop manager.
			props.Add(prop.propKey, prop);

			// Add it to the right rule.
			if (prop.ruleTypeToFollow != PropRuleType.NoRule) {
				InteractionSystem.Manager.PropManager.Instance.AddPropToRule(prop);
			}


			// Precache quests for this character, if it has one.
			if (prop.Npc != null) {
				QuestManager.Instance.PrecacheNextCharacterQuest(prop.propKey, false);
			}

			return true;
		}
		catch (Exception ex) {
			Debug.LogException(ex, this);
			return false;
		}
	}

	/// <summary>
	/// Stops at the first prop whose state machine is not initialised and reports the fraction
	/// counted before it, so the value depends on enumeration order. For example, if the stop comes
	/// at the third of 8 props, it reports 2/8 = 0.25. An empty dictionary skips the loop and
	/// returns true with 1.
	/// </summary>
	private static bool ArePropsInitialised (Dictionary<string, Prop> props, out float percentPropsInitialised)
	{
		var propCount = props.Count;

		var initialisedCount = 0;
		foreach (var currKvp in props) {
			if (!currKvp.Value.stateMachine.IsInitialised) {
				percentPropsInitialised = (float)initialisedCount / (float)propCount;
				return false;
			}
			initialisedCount++;
		}

		percentPropsInitialised = 1;
		return true;
	}

    /// <summary>
    /// A null node returns an empty list without creating the prop manager object. Otherwise one
    /// child GameObject is created per rule node under that object, and only rules for which
    /// Rule.FromXML returns a truthy object are returned.
    /// </summary>
    public static List<Rule> AddPropManagerRulesToScene(XMLNode propManagerRulesNode)
    {
        var returnList = new List<Rule>();

        if (propManagerRulesNode == null)
        {
            return returnList;
        }

        var propManagerGO = ExplorableRoomContents.AddPropManagerGO(null);
			
        var ruleNodes = propManagerRulesNode.GetNodesOfType("rule");
        if (ruleNodes == null) 
        {
			return returnList;
        }

        foreach (var ruleNode in ruleNodes) 
        {
            var ruleGO = new GameObject("UninitialisedRule");
            ruleGO.transform.parent = propManagerGO.transform;
            var addedRule = Rule.FromXML(ruleNode, ruleGO);
            if (addedRule)
                returnList.Add(addedRule);
        }
        return returnList;
    }

    private static void LoadPropManagerRules(XMLNode propManagerRulesNode)
	{
		// Clearing first ensures no rules from an earlier room survive. AddRules is called only
		// when at least one rule was built.
		InteractionSystem.Manager.PropManager.Instance.ClearRules();

        var rulesToAdd = AddPropManagerRulesToScene(propManagerRulesNode);

        if (rulesToAdd.Count > 0)
        	InteractionSystem.Manager.PropManager.Instance.AddRules(rulesToAdd);
	}

	/// <summary>
	/// Each user rule node updates an existing manager rule; a null sequence does nothing.
	/// </summary>
	private void LoadUserRules (IEnumerable<XMLNode> ruleNodes)
	{
		if (ruleNodes == null) {
			return;
		}
		
		foreach (var node in ruleNodes) {
			InteractionSystem.Manager.PropManager.Instance.UpdateRuleFromUserXml(node);
		}
	}
	
	private IEnumerator ShowLevelUpOnLoadCoroutine ()
	{
		// After a 1 second delay, the item "CUR_RP" is added with amount 0. After 2 more seconds
		// the next queued panel is shown.
		yield return new WaitForSeconds(1f);
		// Show Level up notification
		ItemManager.Instance.AddItem("CUR_RP", 0);

		yield return new WaitForSeconds(2f);

		UIGamePanelManager.Instance.TryToShowNextInStack();
	}

	/// <summary>
	/// A spawned prop changes state directly. Otherwise, once Initialised is true, the state is
	/// written onto the prop's node in the room config instead.
	/// </summary>
	public void ChangePropState(string propKey, string state)
	{
		Debug.Log("[ExRoom] Change prop ["+propKey+"] to state ["+state+"]");
		var prop = FindProp(propKey);
		if( prop!=null){
			Debug.Log("Prop not equal to null ");
			prop.ChangeState(state);	
		}
		else
		{
			Debug.Log("Prop equal to null ");
			StartCoroutine(ChangeConfigPropState(propKey, state));
		}
	}

	IEnumerator ChangeConfigPropState(string key, string state)
	{
		// Only the main room config is searched, not the quest config, and the first node whose
		// key matches exactly is used.
		while (!Initialised) {
			yield return 0;
		}

		XMLNode propNode = null;
		var nodes = configLoader.config.GetNodesOfType("prop");
		foreach (var node in nodes) {
			if (node.GetString("key").Equals(key)) {
				propNode = node;
				break;
			}
		}
		if (propNode != null) {
			propNode.SetAttribute("state", state);
		}
		else {
			Debug.LogError("Trying to set a prop state ["+state+"] of a prop that doesn't exist ["+key+"]");
		}
	}

	/// <summary>
	/// Acts only when the request differs from the current state. A spawned prop given false is
	/// deactivated, and an unspawned key given true is loaded; the other two combinations do
	/// nothing.
	/// </summary>
	public void ChangePropActive (string propKey, bool isActive)
	{
		var prop = FindProp(propKey);
		if (prop != null) {
			if (!isActive) {
				DeactivateProp(prop);
			}
		}
		else {
			if (isActive) {
				StartCoroutine(ActivateProp(propKey));
			}
		}
	}

	private void DeactivateProp (Prop prop)
	{
		// The prop is removed from the dictionary before its GameObject is destroyed, so FindProp
		// and ProcessPropSignal stop seeing it at once.
		prop.SetActive(false);
		props.Remove(prop.propKey);
		Destroy(prop.gameObject);
	}

	private IEnumerator ActivateProp (string key)
	{
		// Waits for Initialised, then looks up the config node by key, downloads the bundle
		// through DownloadAndDo and spawns the prop already active. A null downloaded object
		// spawns nothing.
		while (!Initialised) {
			yield return 0;
		}

		var propNode = configLoader.GetPropNode(key);
		if (propNode == null) {
			Debug.LogError("[PROP.LOAD] Can't load prop, no config found for prop type [" + key + "]");
			yield break;
		}

		var propType = propNode.GetString("prefab");
		var bundleKey = Prop.CreateBundleKey(propType);
		if (bundleKey == null) {
			Debug.LogError("[PROP.LOAD] Can't load prop, prefab config not found for prop type \"" + propNode.GetString("key") + "\"");
			yield break;
		}

		Debug.Log("[PROP.LOAD] Loading prop \"" + propNode.GetString("key") + "\" of type \"" + propType + "\"");	
			
		yield return StartCoroutine(BundleManager.Instance.DownloadAndDo<GameObject>(bundleKey, (go) => {

				// Clone the config node for this prop to put in the prop
				if (go == null) {
					return;
				}

				var prop = Prop.InitialiseWithUserXml(rootProp,go, propNode, RoomConfigKey);
				prop.SetActive(true);

				// Add it to the prop manager.
				props.Add(prop.propKey, prop);

		}, Requests.RequestType.RoomPropBundle, false));
	}

	/// <summary>
	/// For each non-null prop, every TriggerSignal in its current state whose signalName equals
	/// signalName exactly, case included, fires its actions. If several triggers match, all of them
	/// fire.
	/// </summary>
	public void ProcessPropSignal (string signalName)
	{
		foreach (var p in props.Values) {

			if (p == null) {
				continue;
			}

			foreach (var t in p.stateMachine.CurrentState.Triggers) {
				if (t is TriggerSignal && (t as TriggerSignal).signalName.Equals(signalName)) {
					Debug.Log("Triggering Signal ["+signalName+"]");
					t.TriggerActions(p);

				}
			}

		}
	}

	void Update ()
	{
		// Does nothing until InitialiseCoroutine has set Initialised.
		if (!Initialised) {
			return;
		}

		// Return opens the chat only when no UIChatPanel exists under the game panel manager.
		if (Input.GetKeyUp(KeyCode.Return)) {
			var chatPanel = UIGamePanelManager.Instance.GetComponentInChildren<UIChatPanel>();
			if (!chatPanel) {
				UIChatPanel.TryOpenChat(true);
			}
        }

        // Finds or recreates the listener whenever it is null. The listener then follows
        // listenerParentOverride when that is set, and the local player otherwise.
        if (listener == null) {
            listener = FindObjectOfType<AvatarListenerAdjustment>();
            if (listener == null) {
                listener = AvatarListenerAdjustment.Create();
            }
        }

        if (listenerParentOverride) {
            listener.KeepAttachedToObject(listenerParentOverride);
        }
        else {
            listener.KeepAttachedToPlayer(localPlayer.transform);
        }
	}

	/// <summary>
	/// A null or empty spawn point, or "custom", uses pos and leaves the prefab's rotation. Any
	/// other name takes position and rotation from ActiveRoom's spawnpoint. The camera starts at
	/// the player with the room's default yaw added, and is initialised later by
	/// InitialiseCoroutine.
	/// </summary>
	private void SpawnLocalPlayer (string spawnPoint, Vector3 pos)
	{
		Debug.Log("Spawning local player at " + spawnPoint);

		var player = Instantiate(Resources.Load("Prefabs/Player")) as GameObject;
        if (string.IsNullOrEmpty(spawnPoint) || spawnPoint.Equals("custom")) {
            player.transform.position = pos;
            Debug.Log($"[{GetType().Name}] Spawning local player at {pos}");
        }
        else {
            var spawnpointTransform = ActiveRoom.GetSpawnpoint(spawnPoint, true);
            player.transform.position = spawnpointTransform.position;
            player.transform.rotation = spawnpointTransform.rotation;
            Debug.Log($"[{GetType().Name}] Spawning local player at point {spawnPoint}");
        }

		player.name = "LocalPlayer";
		localPlayer = player.GetComponent<LocalPlayer>();

		var playerCam = Instantiate(Resources.Load("Prefabs/PlayerCam")) as GameObject;
		playerCam.transform.position = player.transform.position;
		playerCam.transform.eulerAngles += Vector3.up*ActiveRoom.DefaultCameraAngles.y;
		playerCamera = playerCam.GetComponent<ExplorableRoomCamera>();
		playerCamera.playerTarget = localPlayer;
	}
	
	/// <summary>
	/// Ignores the local user and unknown names. The label is destroyed separately from the player
	/// object before the entry is removed.
	/// </summary>
	private void RemoveRemotePlayer (SFSUser user)
	{
		Debug.Log("Remove remote player " + user.Name + "(exrlogic.isinitialised=" + Initialised + ")");

		if (user == GameCore.Instance.LocalUser) {
			return;
		}

		if (remotePlayers.ContainsKey(user.Name)) {
			var remotePlayer = remotePlayers[user.Name];
			if (remotePlayer.playerLabel != null) {
				GameObject.Destroy(remotePlayer.playerLabel.gameObject);
			}
			GameObject.Destroy(remotePlayer.gameObject);
			remotePlayers.Remove(user.Name);
		}
	}

	/// <summary>
	/// Does nothing before Initialised. An existing non-null entry for the same name is removed
	/// first, so a user never has two avatars. The user's name is written to the first child
	/// TextMesh, if there is one.
	/// </summary>
	private void SpawnRemotePlayer (SFSUser user, Vector3 pos, Quaternion rot)
	{
		Debug.Log("Spawn remote player " + user.Name + "(exrlogic.isinitialised=" + Initialised + ")");

		if (!Initialised) {
			return;
		}

		if (remotePlayers.ContainsKey(user.Name) && remotePlayers[user.Name] != null) {
			RemoveRemotePlayer(user);
		}

		Debug.Log("Instantiate remote player " + user.Name);
		var player = Instantiate(Resources.Load("Prefabs/RemotePlayer")) as GameObject;
		player.transform.position = pos;
		player.transform.rotation = rot;

		var textMesh = player.GetComponentInChildren<TextMesh>();
		if (textMesh) {
			textMesh.text = user.Name;
		}

		var playerComponent = player.GetComponent<RemotePlayer>();
		playerComponent.user = user;
		remotePlayers[user.Name] = playerComponent;
	}

	public void StopPlayer ()
	{
		// Unlike the two methods below, this assumes localPlayer is set.
		localPlayer.StopAvatar();
	}

	public void ForcePlayerUnlock ()
	{
		if (localPlayer == null) {
			return;
		}

		localPlayer.ForceUnlock();
	}

	public void SetPlayerLock (bool locked)
	{
		if (localPlayer == null) {
			return;
		}

		if (locked) {
			localPlayer.Lock();
		}
		else {
			localPlayer.Unlock();
		}
	}

	/// <summary>
	/// Refuses a mob that is already in battle or not loaded. The battle scene is the mob's
	/// override, or ActiveRoom.battleID when the override is empty. When instanced, the local user
	/// Id is appended to the battle room name; for example, "B" with Id 7 becomes "B7". The return
	/// data records the mob's position.
	/// </summary>
	public void StartBattle (Mob mob, bool instanced = false)
	{
		if (mob.InBattle) {
			Debug.Log("Trying to start a battle that is already started");
			return;
		}

		if (!mob.IsLoaded) {
			Debug.Log("Trying to start a battle with an un-intialised mob");
			return;
		}

		if (onBattle != null) {
			onBattle();
		}

		// Marked before the transition so a second StartBattle on the same mob is rejected.
		mob.InBattle = true;
		mob.ExplorableRoomName = room.Name;

		// Walks the player to the mob, facing opposite to the mob's forward direction.
		localPlayer.PathFind(mob.transform.position, Quaternion.LookRotation(-mob.transform.forward).eulerAngles, true, null);

        var roomKey = string.IsNullOrEmpty(mob.BattleSceneNameOverride) ? ActiveRoom.battleID : mob.BattleSceneNameOverride;
        var battelRoomName = instanced ? mob.BattleRoomName + localPlayer.user.Id : mob.BattleRoomName;
		var battleData = new BattleRoomTransitionData(roomKey, mob.ToMobData(), true, battelRoomName);


		var explorableData = new ExplorableRoomTransitionData(
			RoomKey,
			mob.gameObject.transform.position,
			IsInstance,
			true,
			this.ServerRoomName,
			RoomConfigKey
		);

		TransitionManager.GoToBattleRoom(battleData, explorableData);
	}

	/// <summary>
	/// Requires the mob to be in battle already. It does not change InBattle, never appends a user
	/// Id, and passes false where StartBattle passes true.
	/// </summary>
	public void JoinBattle (Mob mob)
	{
		if (!mob.InBattle) {
			Debug.Log("Trying to join a battle that isn't already started");
			return;
		}

		if (!mob.IsLoaded) {
			Debug.Log("Trying to start a battle with an un-intialised mob");
			return;
		}

		if (onBattle != null) {
			onBattle();
		}

		mob.ExplorableRoomName = room.Name;

		localPlayer.PathFind(mob.transform.position, Quaternion.LookRotation(-mob.transform.forward).eulerAngles, true, null);

        var roomKey = string.IsNullOrEmpty(mob.BattleSceneNameOverride) ? ActiveRoom.battleID : mob.BattleSceneNameOverride;
		var battleData = new BattleRoomTransitionData(roomKey, mob.ToMobData(), false, mob.BattleRoomName);

		var explorableData = new ExplorableRoomTransitionData(
			RoomKey,
			mob.gameObject.transform.position,
            IsInstance,
			true,
			this.ServerRoomName,
			RoomConfigKey
		);

		TransitionManager.GoToBattleRoom(battleData, explorableData);
	}

	public Prop FindProp (string propKey)
	{
		if (props.ContainsKey(propKey)) {
			return props[propKey];
		}
		return null;
	}

	/// <summary>
	/// Convenience overload that discards usedPlane.
	/// </summary>
	public bool RayCastNavmesh (Ray ray, float distance, Vector3 hintPoint, out RaycastHit hit, bool usePlane = true)
	{
		bool usedPlane;
		return RayCastNavmesh(ray, distance, hintPoint, out hit, out usedPlane, usePlane);
	}

	/// <summary>
	/// Returns false with a default hit before InitialiseCoroutine has created the collider.
	/// Otherwise it tries the nav mesh collider within distance. If that misses and usePlane is
	/// true, it falls back to MathUtil.RayCastPlane with hintPoint, which does not apply the
	/// distance limit. usedPlane tells the caller the hit came from that fallback.
	/// </summary>
	public bool RayCastNavmesh (Ray ray, float distance, Vector3 hintPoint, out RaycastHit hit, out bool usedPlane, bool usePlane = true)
	{
		usedPlane = false;

		if (navMeshCollider == null) {
			hit = new RaycastHit();
			return false;
		}

		if (navMeshCollider.Raycast(ray, out hit, distance)) {
			return true;
		}

		if (!usePlane) {
			return false;
		}

		usedPlane = true;
		if (MathUtil.RayCastPlane(ray, hintPoint, out hit)) {
			return true;
		}

		return false;
	}

	public string RoomKey {
		get { return ActiveRoom.roomID; }
	}

	public string DisplayedName {
		get { return ActiveRoom.displayedName; }
	}

	/// <summary>
	/// Returns early while room is null. A removed variable with a tracked mob destroys the mob. A
	/// tracked mob is updated from the parsed XML. Any other case creates a new mob under
	/// mobRootTrans.
	/// </summary>
	private void UpdateMobFromVar (string varName)
	{
		if (room == null) {
			return;
		}

		var mobVar = room.GetVariable(varName);
		var mobXml = mobVar == null ? null : XMLNodeHandler.convert(mobVar.GetStringValue());

		if (mobVar == null && mobs.ContainsKey(varName)) {
			Destroy(mobs[varName]);
			mobs.Remove(varName);
		}
		else if (mobs.ContainsKey(varName)) {
			var mobGO = mobs[varName];
			var mob = mobGO.GetComponent<Mob>();
			mob.UpdateFromXML(mobXml);
			mob.ExplorableRoomName = room.Name;
		}
		else {
			var mob = Mob.AddUnitialisedToScene();
			mob.UpdateFromXML(mobXml);
			mob.ExplorableRoomName = room.Name;
			var trans = mob.gameObject.transform;
			trans.parent = mobRootTrans;
			mobs[varName] = mob.gameObject;
		}
	}

	public void OnObjectMessage (BaseEvent evt)
	{
		// Not gated by Initialised; only the "rm" command is handled, and it removes the sender's
		// avatar.
		var msg = (ISFSObject)evt.Params["message"];
		var sender = (SFSUser)evt.Params["sender"];

		if (msg.ContainsKey("cmd")) {
			var command = msg.GetUtfString("cmd");
			switch (command) {
				case "rm":
					Debug.Log("Removing player unit " + sender.Id);			
					RemoveRemotePlayer(sender);
					break;
			}
		}
	}

	public void OnConnectionLost (BaseEvent evt)
	{
		Debug.LogWarning($"[{GetType().Name}] Explorable logic currently doesn't handle server connection loss");
	}	

	public void OnRoomVariableUpdate (BaseEvent evt)
	{
		var changedVars = (ArrayList)evt.Params["changedVars"];
		var room = (SFSRoom)evt.Params["room"];

		// Events for other rooms are ignored once room is set. Before that, each call reaches
		// UpdateMobFromVar, which returns because room is null.
		if (this.room != null && room.Name != this.room.Name) {
			return;
		}

		foreach (string varName in changedVars) {
			if (varName.StartsWith("mob")) {
				UpdateMobFromVar(varName);
			}
		}
	}	

	/// <summary>
	/// Ignores the local user. For a known remote player, each changed variable is applied.
	/// Movement needs x, y and z to change together, and battling hides or shows the avatar and
	/// label. An unknown user is spawned as soon as spawnPointSet is true, with the same defaults
	/// as InitialiseCoroutine.
	/// </summary>
	public void OnUserVariableUpdate (BaseEvent evt)
	{
		if (!Initialised) {
			return;
		}

		var changedVars = (ArrayList)evt.Params["changedVars"];
		var user = (SFSUser)evt.Params["user"];

		if (user == GameCore.Instance.LocalUser) {
			return;
		}

		if (remotePlayers.ContainsKey(user.Name)) {
			if (changedVars.Contains("avatar")) {
				Debug.Log("Changing Avatar");
				remotePlayers[user.Name].ChangeAvatar(user.GetVariable("avatar").GetStringValue());
			}
			if (changedVars.Contains("level")) {
				remotePlayers[user.Name].ChangeLevel(user.GetVariable("level").GetIntValue());
			}
			if (changedVars.Contains("x") && changedVars.Contains("y") && changedVars.Contains("z")) {
				remotePlayers[user.Name].PathFind(new Vector3(
					(float)user.GetVariable("x").GetDoubleValue(),
					(float)user.GetVariable("y").GetDoubleValue(),
					(float)user.GetVariable("z").GetDoubleValue()
				), Vector3.zero, false, null);
			}
			if (changedVars.Contains("name")) {
				// The label is rewritten with user.Name, not with the "name" variable's value.
				remotePlayers[user.Name].GetComponentInChildren<TextMesh>().text = user.Name;
			}
			if (changedVars.Contains("battling")) {
				if (user.GetVariable("battling").GetBoolValue()) {
					if (remotePlayers[user.Name].playerLabel != null) {
						remotePlayers[user.Name].playerLabel.gameObject.SetActive(false);
					}

					remotePlayers[user.Name].gameObject.SetActive(false);
				}
				else {
					if (remotePlayers[user.Name].playerLabel != null) {
						remotePlayers[user.Name].playerLabel.gameObject.SetActive(true);
					}
					remotePlayers[user.Name].gameObject.SetActive(true);
				}
			}
			if (changedVars.Contains("chatting")) {
				remotePlayers[user.Name].ChangeIsChatting(user.GetVariable("chatting").GetBoolValue());
			}
		}
		else if (user.ContainsVariable("spawnPointSet") && user.GetVariable("spawnPointSet").GetBoolValue()) {
			var pos = new Vector3(0f, 1f, 0f);
			if (user.ContainsVariable("x") && user.ContainsVariable("y") && user.ContainsVariable("z")) {
				pos.x = (float)user.GetVariable("x").GetDoubleValue();
				pos.y = (float)user.GetVariable("y").GetDoubleValue();
				pos.z = (float)user.GetVariable("z").GetDoubleValue();
			}
			var rotAngle = 0f;
			if (user.ContainsVariable("rot")) {
				rotAngle = (float)user.GetVariable("rot").GetDoubleValue();
			}
			SpawnRemotePlayer(user, pos, Quaternion.Euler(0f, rotAngle, 0f));
		}
	}

	public void OnUserExitRoom (BaseEvent evt)
	{
		if (!Initialised) {
			return;
		}

		var room = (Room)evt.Params["room"];
		var user = (SFSUser)evt.Params["user"];

		Debug.Log("User: " + user.Name + " has just left Room: " + room.Name);
		RemoveRemotePlayer(user);
	}

	/// <summary>
	/// Only logs. Remote avatars appear later, when the user's spawnPointSet variable arrives in
	/// OnUserVariableUpdate.
	/// </summary>
	public void OnUserEnterRoom (BaseEvent evt)
	{
		if (!Initialised) {
			return;
		}

		var room = (Room)evt.Params["room"];
		var user = (User)evt.Params["user"];

		Debug.Log("User: " + user.Name + " has just joined Room: " + room.Name);
	}
	
	public void OnUserChat (BaseEvent evt)
	{
		if (!Initialised) {
			return;
		}

		var sender = (User)evt.Params["sender"];
		var strMessage = evt.Params["message"] as string;
		// The first three characters are the type code and the text starts after the fourth, which
		// is skipped. For example, "TLK hello" gives "TLK" and "hello".
		var typeCode = strMessage.Substring(0, Mathf.Min(strMessage.Length, 3));
		var actMessage = strMessage.Substring(4);

		switch (typeCode) {
			case "EMO":
				if (sender.IsItMe) {
					Debug.Log("enters into it is me");
					instance.localPlayer.Emote(actMessage);
				}
				else {
					remotePlayers[sender.Name].Emote(actMessage);
				}
				break;
			case "TLK":
				if (GameCore.Instance.ChatEnabled) {
					if (sender.IsItMe) {
						instance.localPlayer.Speak(actMessage, DialogOptions.Originator.player);
					}
					else {
						// A remote sender is silenced when the local user's "mute" string contains
						// the sender's name as a substring.
						if (!localPlayer.user.ContainsVariable("mute") || !localPlayer.user.GetVariable("mute").GetStringValue().Contains(sender.Name)) {					
							remotePlayers[sender.Name].Speak(actMessage, DialogOptions.Originator.remote);
						}
					}
				}
				break;
		}
	}

}
