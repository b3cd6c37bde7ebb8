/*
 * Builds and drives an avatar's visible character model from asset bundles: either a player
 * character assembled from an AvatarConfig, or an NPC loaded as a single prefab. ChangePc parses
 * or takes a config and starts the bundle downloads. Update then polls readiness each frame and
 * reports progress; once everything is in, it swaps the rig, restores the animator, spawns hat,
 * hair, mask and gauntlet items, and keeps the state that was playing. ChangeNpc instead runs a
 * coroutine that waits for one bundle and replaces the rig with it. Every rig swap rebuilds
 * attachmentSlots from child transforms whose names start with ATTACH_, and item spawning,
 * coloring and holding all look slots up there. A queued AvatarAction is stepped once per frame by
 * Update, and a pending player rig swap waits until that action finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bundles;
using Item;
using Requests;

public class VisualAvatar : AvatarBase
{
    /// <summary>
    /// Fired from Update while a player change waits for bundles, carrying the progress reported by
    /// IsConfigBundlesReady, and fired once more with 1 after the new rig, animator and items are
    /// in place.
    /// </summary>
    public readonly GameEvent<float> OnPcDownloadProgressChange = new GameEvent<float>();

    #region Constants

    /// <summary>
    /// Prefix that marks a transform as an attach point; ExtractAttachSlots strips it and looks the
    /// remainder up in NameToSlot.
    /// </summary>
    private static string attachmentName = "ATTACH_";

    /// <summary>
    /// Keys are matched exactly, so ATTACH_HAND_WP_EQUIP_L maps to OffhandWeapon, not
    /// PrimaryWeapon. Names with no entry, and Body, never reach attachmentSlots.
    /// </summary>
    protected static Dictionary<string, AttachmentSlot> NameToSlot = new Dictionary<string, AttachmentSlot>
    {
		// These are the base attach point names.
    	{"HEAD", AttachmentSlot.Head},
    	{"HAT", AttachmentSlot.Hat},
        {"MASK", AttachmentSlot.Mask},
    	{"HAIR", AttachmentSlot.Hair},
    	{"GAUNTLETS_EQUIP", AttachmentSlot.Gauntlet},
    	{"HAND_WP_EQUIP", AttachmentSlot.PrimaryWeapon},
    	{"HAND_WP_EQUIP_L", AttachmentSlot.OffhandWeapon},
    	{"MEL_LARGE_HOLD", AttachmentSlot.Holster_Melee_Big},
    	{"RNG_LARGE_HOLD" , AttachmentSlot.Holster_Ranged_Big},
    	{"RNG_SMALL_HOLD" , AttachmentSlot.Holster_Ranged_Small},
    	{"MEL_SMALL_HOLD" , AttachmentSlot.Holster_Melee_Small},
    };

    protected static Dictionary<string, AttachmentSlot> SubcategoryToHolster = new Dictionary<string, AttachmentSlot>
    {
		// These are the equipable weapon subcategories.
		{"MEL_LRG", AttachmentSlot.Holster_Melee_Big},
    	{"RNG_LRG", AttachmentSlot.Holster_Ranged_Big},
    	{"RNG_SML", AttachmentSlot.Holster_Ranged_Small},
    	{"MEL_SML", AttachmentSlot.Holster_Melee_Small},
    };

	/// <summary>
	/// ChangeCharacterStaticItems spawns only the config slots listed here; any other entry is
	/// skipped there, and Body and Head are built by ChangePcRig instead.
	/// </summary>
	protected static Dictionary<AvatarConfig.EquipableSlots, AttachmentSlot> ItemToSimpleSlot = new Dictionary<AvatarConfig.EquipableSlots, AttachmentSlot>
	{
		{AvatarConfig.EquipableSlots.Hat, AttachmentSlot.Hat},
		{AvatarConfig.EquipableSlots.Gauntlet, AttachmentSlot.Gauntlet},
		{AvatarConfig.EquipableSlots.Hair, AttachmentSlot.Hair},
		{AvatarConfig.EquipableSlots.Mask, AttachmentSlot.Mask},
	};

    #endregion

    #region Local Data

    //Base attach slot
    protected Dictionary<AttachmentSlot, Transform> attachmentSlots = new Dictionary<AttachmentSlot, Transform>(30);
    /// <summary>
    /// Component added to the current rig root and replaced on every rig swap; many methods treat
    /// null as no rig loaded yet.
    /// </summary>
    public CharacterAnimator characterAnim;
    /// <summary>
    /// Built from the rig's animator on each swap and set to null when an NPC swap destroys the old
    /// rig; DoLocomotion does nothing while it is null.
    /// </summary>
    protected Locomotion locomotion;
    /// <summary>
    /// Stepped by Update once per frame and set back to null when its coroutine ends.
    /// </summary>
    protected AvatarAction currentAction = null;

    /// <summary>
    /// Set by ChangePc and cleared by Update only after the new rig is built; Ready is false while
    /// it is set.
    /// </summary>
    protected bool changingPc = false; // PC = "player character"
    /// <summary>
    /// True only while CreateNpcFromBundleCoroutine waits for and builds the NPC rig.
    /// </summary>
    protected bool changingNpc = false; //For now shares the same code. If we need different settings for PC -> NPC change functions, we'll have to split it in two.
    /// <summary>
    /// Static, so one block is reused by every avatar and each use clears it first. Update creates
    /// it before the first ChangePcRig call, which relies on it existing.
    /// </summary>
    protected static MaterialPropertyBlock mpb = null;

    // To handle the head appearance change.
    private Transform headSlot;
    //---

    private WeaponStance currentStance = WeaponStance.Default;
	/// <summary>
	/// Empty until ChangePc or ChangeNpc runs, and Update returns at once while it is empty. Holds
	/// the raw config XML, the config's ToString, or the Bundle: key for NPCs.
	/// </summary>
	protected string configString = string.Empty;
	/// <summary>
	/// Player config; NPC changes leave it untouched.
	/// </summary>
	protected AvatarConfig avConfig;
    #endregion

    #region Enums

    /// <summary>
    /// Body has no attach point name; ReturnAttachmentPoint resolves it from the skinned meshes
    /// instead.
    /// </summary>
    public enum AttachmentSlot
    {
		Hair,
		Mask,
		Hat,
		Gauntlet,
		PrimaryWeapon,
		OffhandWeapon,
		Head,
		Holster_Ranged_Small,
		Holster_Melee_Small,
		Holster_Ranged_Big,
		Holster_Melee_Big,
		Body,
	}

    /// <summary>
    /// currentStance is set to CustomAction when an action installs its own controller.
    /// </summary>
    public enum WeaponStance
    {
		Default,
		WieldingRanged,
		WieldingMelee,
		WieldingGaunlet,
		HiddenWeapons,
		CustomAction,
	}

    #endregion

    #region Avatar Actions
    /// <summary>
    /// Read from a hat's cloth hathair attribute in ChangeCharacterStaticItems. Full and FullNo
    /// keep the default hair, Half and HalfNo use the fitted hair, and No and NoNo spawn no hair.
    /// Only Full, Half and No let a mask spawn; None, FullNo, HalfNo and NoNo hide it.
    /// </summary>
    public enum HatHair
    {
        None = 0,
        Full,
        FullNo,
        Half,
        HalfNo,
        No,
        NoNo
    }

    /// <summary>
    /// One scripted animation action. Assign it to the action property, and Update steps DoAction
    /// through MoveNext once per frame until customTime passes or the animator signals the end.
    /// </summary>
    public class AvatarAction
    {
        public WeaponStance customStance = WeaponStance.CustomAction;
        public RuntimeAnimatorController customController;
        public Item.ItemDefn customHolding;
		public string customTrigger = string.Empty;
		public System.Action actionDelegate;
        public float customTime = 0f;

        public bool jumpingAction = false;
        /// <summary>
        /// Stays -1 unless jumpingAction is set; then DoAction copies the animator's JumpingTime
        /// float into it every frame while waiting.
        /// </summary>
        public float jumpValue = -1;

        /// <summary>
        /// Registered on the animator by name when DoAction starts, alongside the DoAction
        /// delegate.
        /// </summary>
        protected Dictionary<string, System.Action> eventListeners = new Dictionary<string, System.Action>();
		protected IEnumerator coroutine = null;

		/// <summary>
		/// Dropping the coroutine makes the next MoveNext start DoAction from the beginning;
		/// listeners added with AddAnimationEventListener are kept.
		/// </summary>
		public void Reset()
		{
			actionDelegate = null;
            coroutine = null;
        }

        public bool MoveNext(VisualAvatar target)
		{
			// Created on the first step so the coroutine is bound to the avatar that runs it.
			if (coroutine == null)
			{
				coroutine = DoAction(target);
			}
			return coroutine.MoveNext();
		}

        public void AddAnimationEventListener(string eventName, System.Action eventDelegate)
        {
            // Dictionary.Add throws ArgumentException if the same event name is added twice to one
            // action.
            eventListeners.Add(eventName, eventDelegate);
        }
        
        /// <summary>
        /// Steps in order: wait for a rig, register listeners, swap in the custom controller, hold
        /// the custom item and wait for it, fire the trigger, wait for the end, then clean up. Each
        /// yield hands control back to Update until the next frame.
        /// </summary>
        public IEnumerator DoAction(VisualAvatar target)
        {
            while (target.characterAnim == null) yield return 0;
            if (actionDelegate != null)
            {
                target.characterAnim.AddListener("DoAction", actionDelegate);
            }

            foreach(string eventName in eventListeners.Keys)
            {
                target.characterAnim.AddListener(eventName, eventListeners[eventName]);
            }
            
			// AssignAnimator at the end of DoAction puts the default controller back.
			if (customController != null)
			{
                while (target.characterAnim == null) yield return 0;
				target.characterAnim.animator.runtimeAnimatorController = customController;
				target.currentStance = WeaponStance.CustomAction;
			}

			if (customHolding != null)
			{
				// HoldItem calls back with null right away when it cannot spawn, so the wait ends
				// at once in that case. Otherwise the wait ends after the bundle is cached and the
				// item spawned.
				bool waiting = true;
				target.HoldItem(customHolding, delegate(GameObject go)
					{
						waiting = false;
					}
				);
				while (waiting) yield return null;
			}

			if (!string.IsNullOrEmpty(customTrigger))
			{
				target.characterAnim.animator.SetTrigger(customTrigger);
			}

			// A positive customTime ends the action by time alone. For example, 1.5 waits until
			// Time.time is 1.5 seconds past the start, and animator tags are ignored.
			if (customTime > 0.0f)
			{
				float startTime = Time.time;
				while (Time.time - startTime < customTime) yield return 0;
			}
			else
			{
				Animator anim = target.characterAnim.animator;
                while (true)
				{
                    // Only layer 0 is checked: the action ends when the current state is tagged
                    // FinishAction or a transition with user name FinishedAction is under way.
                    // With neither, the loop keeps yielding and the action stays set.
                    if (anim.GetCurrentAnimatorStateInfo(0).IsTag("FinishAction"))
                    {
                        break;
                    }
                    
                    if (anim.IsInTransition(0) && anim.GetAnimatorTransitionInfo(0).IsUserName("FinishedAction"))
                    {
                        break;
                    }

                    if(jumpingAction)
                    {
                        jumpValue = anim.GetFloat("JumpingTime");
                    }

                    yield return 0;
				}
			}
			// Cleanup drops the held weapons, clears the animator's listeners and reloads the
			// default controller.
			target.HoldItem(null, null);
            target.characterAnim.ClearListeners();
            target.AssignAnimator();
        }
	}

	#endregion

	#region Private Methods
	/// <summary>
	/// Color.clear means leave unchanged. For example, passing Color.clear as the primary color
	/// sets only _Color3 on each material of the renderer.
	/// </summary>
	private void SetColorOfAvatarMaterial(Renderer r, Color primaryColor, Color secondaryColor)
    {
        if(r == null)
        {
            return;
        }

        foreach (Material m in r.materials)
        {
            if (primaryColor != Color.clear)
            {
                m.SetColor("_Color2", primaryColor);
            }
            if (secondaryColor != Color.clear)
            {
                m.SetColor("_Color3", secondaryColor);
            }
        }
    }
	#endregion

	#region Public Methods
    /// <summary>
    /// False during a pending PC or NPC change even though the old rig may still exist.
    /// </summary>
    public bool Ready { get { return !IsChangingAvatar && characterAnim != null; } }
    private bool IsChangingAvatar { get { return this.changingNpc || this.changingPc; } }
    public Vector3 animationDeltaPosition
    {
        get
        {
            // Falls back to no movement and no rotation, so callers can apply the delta before any
            // rig is loaded.
            if (characterAnim == null)
            {
                return Vector3.zero;
            }

            return characterAnim.animationDeltaPosition;
        }
    }
    public Quaternion animationDeltaRotation
    {
        get
        {
            if (characterAnim == null)
            {
                return Quaternion.identity;
            }

            return characterAnim.animationDeltaRotation;
        }
    }

    /// <summary>
    /// For Body, returns the first skinned mesh whose renderer name doesn't start with AVT. For
    /// other slots, and for Body when no mesh qualifies, reads attachmentSlots, whose indexer
    /// throws KeyNotFoundException for a slot the current rig didn't provide.
    /// </summary>
    public Transform ReturnAttachmentPoint(AttachmentSlot a)
	{
		if(a == AttachmentSlot.Body)
		{
			// Legacy Support for projects that use default character rig without the visualAvatar component.
			SkinnedMeshRenderer[] renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(SkinnedMeshRenderer smr in renderers)
			{
				if(smr.gameObject.renderer.name.StartsWith("AVT"))
				{
					continue;
				}

				return smr.gameObject.transform;
			}
		}
		return attachmentSlots[a];
	}

	/// <summary>
	/// Returns the first Renderer on the slot transform or below it.
	/// </summary>
	public Renderer ReturnRenderer(AttachmentSlot a)
	{
		Transform bodyMeshAttachSlot = ReturnAttachmentPoint(a);

		if (bodyMeshAttachSlot != null)
		{
			// ExtractAttachSlots finds 'ATTACH_' links the bundle root, on the pc rig case, we know that the renderer root is 1 level below the attach bone root.
			return bodyMeshAttachSlot.GetComponentInChildren<Renderer>();
		}
		Debug.LogError("No renderer registred for " + a);
		return null;
	}

	/// <summary>
	/// With a null renderer, the slot is used to find one; nothing happens if that lookup also
	/// gives null.
	/// </summary>
	public void SetColorOfAvatarMaterial(AttachmentSlot attachmentSlot, Renderer r, Color selectedColor, Color selectedColor2)
    {
        if (r == null)
        {
            r = ReturnRenderer(attachmentSlot);
        }

        if (r != null)
        {
            SetColorOfAvatarMaterial(r, selectedColor, selectedColor2);
        }
    }

	//Set Color Shader
	public void SetColorOfAvatarMaterial(AttachmentSlot attachmentSlot, Color selectedColor, Color selectedColor2)
    {
        // Looks the renderer up once and passes it on, so the overload above doesn't search again.
        Renderer r = ReturnRenderer(attachmentSlot);

        if (r != null)
        {
            SetColorOfAvatarMaterial(attachmentSlot, r, selectedColor, selectedColor2);
        }
    }

	public bool IsRunning
	{
		get
		{
			if(characterAnim != null && characterAnim.animator != null)
			{
				// A Speed parameter above 0.5 counts as running; a missing rig or animator reads
				// as not running.
				return characterAnim.animator.GetFloat("Speed") > 0.5f;
			}
			return false;
		}
	}

	#endregion

	#region Properties
	public string avatarConfig
	{
		get
		{
			return this.configString;
		}
	}

	public AvatarAction action
	{
		get {return currentAction;}
		set
		{
			// Logs when an action is already running but still replaces it; the replaced action is
			// no longer stepped.
			if(currentAction != null)
			{
				Debug.LogError("Already performing an action!");
			}
			currentAction = value;
		}
	}

	public WeaponStance weaponStance
	{
		get {return currentStance;}
		set
		{
			if (currentStance == value)
			{
				return;
			}
			currentStance = value;
		}
	}
	#endregion

	#region Unity Methods
	void Update()
	{
		// No config yet means nothing to step or build, actions included.
		if (string.IsNullOrEmpty(configString))
		{
			return;
		}

		if (currentAction != null)
		{
			// False means DoAction has finished; clearing it lets a pending player change go ahead
			// on a later frame.
			if (!currentAction.MoveNext(this))
			{
				currentAction = null;
			}
		}
		else
		{
			if (changingPc)
			{
                float progress;
                bool errorDownloading;
                // Polled every frame until all config bundles are ready or one fails.
                bool result = avConfig.IsConfigBundlesReady(out progress,out errorDownloading);

                if(errorDownloading)
                {
                    // On a download error, the body item is reset to default and ChangePc restarts
                    // downloads for the changed config; changingPc stays true, so polling resumes
                    // next frame.
                    Debug.LogError("[VisualAvatar] Encountered error while getting config bundles ready, resetting body: " + avConfig);
                    avConfig.ResetItemToDefault(AvatarConfig.EquipableSlots.Body);
                    ChangePc(avConfig);
                    return;
                }

                if (result == false)
                {
                    this.OnPcDownloadProgressChange.Fire(progress);
                    return;
                }
                if (mpb == null)
                {
                    mpb = new MaterialPropertyBlock();
                }
                // Captures layer 0's state before the rig is replaced. For example, a looping
                // state at normalizedTime 2.3 resumes at 0.3 on the new rig.
                float animatedTime = 0f;
                AnimatorStateInfo info = new AnimatorStateInfo();
                if (characterAnim && characterAnim.animator)
                {
                    info = characterAnim.animator.GetCurrentAnimatorStateInfo(0);
                    animatedTime = info.normalizedTime % 1f;
                }
                // Order matters: ChangePcRig creates the new characterAnim and slots,
                // AssignAnimator needs that animator, and the static items need the slots.
                ChangePcRig();

                AssignAnimator();
                ChangeCharacterStaticItems();

                // A default AnimatorStateInfo has nameHash 0, so nothing is replayed when there
                // was no previous rig; only a positive hash is replayed.
                if (info.nameHash > 0 && characterAnim && characterAnim.animator)
                {
                    characterAnim.animator.Play(info.nameHash, 0, animatedTime);
                }
                changingPc = false;
                this.OnPcDownloadProgressChange.Fire(1f);
			}
		}
	}

    /// <summary>
    /// Picks a renderer by the item's subcategory: Hat, Mask or Body. Any other subcategory gets no
    /// color.
    /// </summary>
    private void UpdateColorsOfClothing(Dictionary<AvatarConfig.EquipableSlots, Item.UserItem> itemSlots)
    {
        foreach (KeyValuePair<AvatarConfig.EquipableSlots, Item.UserItem> entry in itemSlots)
        {
            Item.UserItem itemSlot = entry.Value;

            // Both checks return from the whole method, which ends the loop at this entry.
            if (itemSlot.defn.category != Item.ItemCategory.Clothes)
            {
                return;
            }
            if (!WardrobeColorHelper.CheckIfItemHasColor(entry.Value))
            {
                return;
            }
            List<Color> colors = WardrobeColorHelper.GetColorOfItem(itemSlot);
            // Expects at least two colors: the first goes to _Color2, the second to _Color3.
            Color colors1 = colors[0];
            Color colors2 = colors[1];

            Debug.Log("## Looking for color application##");

            switch (itemSlot.defn.subCategory)
            {
                case "Hat":
                    SetColorOfAvatarMaterial(ReturnRenderer(AttachmentSlot.Hat), colors1, colors2);
                    break;
                case "Mask":
                    SetColorOfAvatarMaterial(ReturnRenderer(AttachmentSlot.Mask), colors1, colors2);
                    Debug.Log("## Mask color application##");
                    break;
                case "Body":
                    SetColorOfAvatarMaterial(ReturnRenderer(AttachmentSlot.Body), colors1, colors2);
                    break;
            }
        }
    }

	public void ChangeNpc(string mediaBundleInnerKey)
    {
		// Ignored when empty, when it equals the current config, or when it lacks the
		// case-sensitive Bundle: prefix.
		if (string.IsNullOrEmpty(mediaBundleInnerKey) || mediaBundleInnerKey == configString)
		{
			return;
		}
    
		if (!mediaBundleInnerKey.StartsWith("Bundle:", System.StringComparison.Ordinal))
		{
			return;
		}

		// For example, Bundle:Guard loads key Guard. The coroutine runs synchronously up to its
		// first yield, so changingNpc is already true when this returns.
		StartCoroutine (CreateNpcFromBundleCoroutine (mediaBundleInnerKey.Substring ("Bundle:".Length)));
		// Stored only after the coroutine starts; a repeat call with the same key is then ignored.
		configString = mediaBundleInnerKey;
    }

	public void ChangePc(string avatarXml)
	{
		// Skips only when the same XML is given again and a parsed config already exists.
		if ( (avatarXml == configString) && (avConfig != null))
		{
			return;
		}
		configString =  avatarXml;
		avConfig = AvatarConfig.ParseConfig(configString);
		changingPc = true;
        // Only starts downloads; Update swaps the rig later, once IsConfigBundlesReady reports
        // every bundle ready.
        avConfig.DownloadConfigBundles();
	}
	
	/// <summary>
	/// Unlike the string overload, this always restarts even for an unchanged config; Update's
	/// error path calls it to retry.
	/// </summary>
	public virtual void ChangePc(AvatarConfig newConfig)
    {
		avConfig = newConfig;
		configString = newConfig.ToString();
		changingPc = true;
        avConfig.DownloadConfigBundles();
	}

    public bool Visible
    {
        get
        {
            // True only when a rig exists and its root is active itself. The setter does nothing
            // without a rig.
            if (characterAnim != null && characterAnim.gameObject.activeSelf)
            {
                return true;
            }

            return false;
        }

        set
        {
            if (characterAnim)
            {
                characterAnim.gameObject.SetActive(value);
            }
        }
    }
    
    /// <summary>
    /// Loads the default controller from Resources; the as cast yields null if the asset is missing
    /// or isn't a controller. Virtual so a subclass can supply another controller.
    /// </summary>
    protected virtual void AssignAnimator()
    {
        characterAnim.animator.runtimeAnimatorController = Resources.Load("Animations/PlayerAnimations") as RuntimeAnimatorController;
    }

    /// <summary>
    /// Same body as the base AssignAnimator, but not virtual, so a subclass override of
    /// AssignAnimator is not used here.
    /// </summary>
    public void SetAnimator()
    {
        characterAnim.animator.runtimeAnimatorController = Resources.Load("Animations/PlayerAnimations") as RuntimeAnimatorController;
    }

    /// <summary>
    /// Needs a Body item in the config whose bundle has finished downloading, plus the shared
    /// property block; Update guarantees both before calling.
    /// </summary>
    protected void ChangePcRig()
    {
        if (!avConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Body))
        {
            Debug.LogError("[VisualAvatar] No body config set, can't change player rig");
            return;
        }
        // The old rig's footstep sound is read before the rig is destroyed and given to the new
        // FootStepHandler at the end.
        string footstepSound = "";
        if(characterAnim != null)
        {
            FootStepHandler footHandler = characterAnim.gameObject.GetComponent<FootStepHandler>();
            if (footHandler != null)
            {
                footstepSound = footHandler.FootstepSound;
            }
            // Unity defers Destroy to the end of the frame, so the old rig still exists while the
            // new one is built.
            Destroy(characterAnim.gameObject);
        }


        UserItem bodyItem = avConfig.itemSlots[AvatarConfig.EquipableSlots.Body];
        BundleKey bky = ItemDefn.CreateMediaBundleKey(bodyItem.defn.key, bodyItem.defn.IsGendered, avConfig.gender);
        GameObject rootMesh = BundleManager.Instance.GetSingleAsset<GameObject>(bky);
        if(rootMesh == null)
        {
            Debug.LogError("[VisualAvatar] Player rig was null, make sure the following bundle is downloaded before changing rig: " + bky);
            return;
        }

        rootMesh.layer = gameObject.layer;
        // Only the root and its direct children get the avatar layer; deeper transforms keep their
        // own.
        foreach(Transform t in rootMesh.transform) 
        {
            t.gameObject.layer = rootMesh.layer;
        }
        mpb.Clear();

        // Set body colors
        if (rootMesh != null)
        {
            Renderer[] bodyRenderers = rootMesh.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in bodyRenderers)
            {
                // Skin colors go through Renderer.material, while the head and hair below use the
                // shared property block: sb goes to _Color1 and sh to _Color4.
                if (avConfig.characterColors.colors.ContainsKey("sb"))
                {
                    r.renderer.material.SetColor("_Color1", avConfig.characterColors.colors["sb"]);
                }
                if (avConfig.characterColors.colors.ContainsKey("sh"))
                {
                    r.renderer.material.SetColor("_Color4", avConfig.characterColors.colors["sh"]);
                }
                // An item color on the body tints _Color2 and _Color3 of every material of every
                // body renderer.
                if (WardrobeColorHelper.CheckIfItemHasColor(bodyItem))
                {
                    List<Color> colors = WardrobeColorHelper.GetColorOfItem(bodyItem);
                    foreach (Material m in r.renderer.materials)
                    {
                        m.SetColor("_Color2", colors[0]);
                        m.SetColor("_Color3", colors[1]);
                    }
                }
            }

            // Setting up the transform
            rootMesh.transform.parent = this.transform;
            rootMesh.transform.localPosition = Vector3.zero;
            rootMesh.transform.localRotation = Quaternion.identity;
        }

        // Extracting attach slots.
        attachmentSlots.Clear();
        // Starts from an empty map, so slots from the previous rig don't survive the swap.
        ExtractAttachSlots(rootMesh.gameObject);

        // Animation (needs to be after attach slots extraction, since animator component destroys slot extras.
        characterAnim = rootMesh.AddComponent<CharacterAnimator>();
        // Locomotion must be rebuilt because it holds the new rig's animator.
        this.locomotion = new Locomotion(characterAnim.animator);

            #region Head

        // Head specific part
        headSlot = null;
        // The head item is spawned only if the rig has a head slot and the config has a Head item.
        if (attachmentSlots.TryGetValue(AttachmentSlot.Head, out headSlot))
        {
            if (avConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Head))
            {
                GameObject spawnedHead = SpawnItem(headSlot, avConfig.itemSlots[AvatarConfig.EquipableSlots.Head].defn);

                // Set head colors
                mpb.Clear();
                if (avConfig.characterColors.colors.ContainsKey("sb"))
                {
                    mpb.AddColor("_Color1", avConfig.characterColors.colors["sb"]);
                }
                if (avConfig.characterColors.colors.ContainsKey("sh"))
                {
                    mpb.AddColor("_Color2", avConfig.characterColors.colors["sh"]);
                }
                if (avConfig.characterColors.colors.ContainsKey("eye"))
                {
                    mpb.AddColor("_Color3", avConfig.characterColors.colors["eye"]);
                }
                if (avConfig.characterColors.colors.ContainsKey("lb"))
                {
                    mpb.AddColor("_Color4", avConfig.characterColors.colors["lb"]);
                }
                if (avConfig.characterColors.colors.ContainsKey("hb"))
                {
                    mpb.AddColor("_EyeBrow", avConfig.characterColors.colors["hb"]);
                }
                Renderer[] headRenderers = spawnedHead.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in headRenderers)
                {
                    r.SetPropertyBlock(mpb);
                }
                //-------------------------------------

                // Extracting slots on the head object.
                ExtractAttachSlots(spawnedHead);
            }
            // After removal, TrySpawnItem and DropItemFromSlot find no Head slot, so they can't
            // clear the spawned head. Slots found on the head object stay, overriding body ones
            // with the same name.
            attachmentSlots.Remove(AttachmentSlot.Head);
        }
        //---------

            #endregion

        FootStepHandler footSteps = characterAnim.gameObject.AddComponent<FootStepHandler>();
        footSteps.FootstepSound = footstepSound;
    }

    /// <summary>
    /// Spawns hat, gauntlet, hair and mask items on a freshly extracted rig and colors them. The
    /// hat's hathair setting decides which hair variant appears and whether the mask spawns.
    /// </summary>
    private void ChangeCharacterStaticItems()
    {
        // Hat/Hair logic.
        bool wearingFullHair = true;
        bool wearingHalfHair = false;
        bool showingHair = true;

        if(avConfig.itemSlots.ContainsKey(AvatarConfig.EquipableSlots.Hat))
        {
            UserItem hatItem = avConfig.itemSlots[AvatarConfig.EquipableSlots.Hat];
            XMLNode clothNode = hatItem.defn.details.GetFirstNodeOfType("cloth");
            
            if (clothNode != null)
            {
                string hatHairValue = clothNode.GetAttribute("hathair");
                if (!string.IsNullOrEmpty(hatHairValue))
                {
                    // Enum.Parse is case-sensitive and throws ArgumentException for an unknown
                    // value. For example, HalfNo gives wearingFullHair false, wearingHalfHair true
                    // and showingHair false.
                    HatHair val = (HatHair)System.Enum.Parse(typeof(HatHair), hatHairValue);
                    wearingFullHair = val.Equals(HatHair.Full) || val.Equals(HatHair.FullNo);
                    wearingHalfHair = val.Equals(HatHair.Half) || val.Equals(HatHair.HalfNo);
                    showingHair = val.Equals(HatHair.Full) || val.Equals(HatHair.Half) || val.Equals(HatHair.No);
                }
            }
        }

        // Spawn static items
        Transform attachSlot;
        AttachmentSlot slot;
        // Items whose slot isn't listed in ItemToSimpleSlot, or whose attach point this rig lacks,
        // are skipped.
        foreach(KeyValuePair<AvatarConfig.EquipableSlots, UserItem> entry in avConfig.itemSlots)
        {
            // Is the item in the wardrobe?
            if (!ItemToSimpleSlot.TryGetValue(entry.Key, out slot)) continue;

            // Does the current character has an attachment slot for the item?
            if (!attachmentSlots.TryGetValue(slot, out attachSlot)) continue;

            // Spawn the item on the correct slot.
            GameObject go = null;
            // Full hair uses the HAIR_DEF children and half hair the HAIR_FIT ones; with neither,
            // no hair is spawned.
            if (slot == AttachmentSlot.Hair)
            {
                if (wearingFullHair)
                {
                    go = SpawnSubItem(attachSlot, entry.Value.defn, "HAIR_DEF");
                }
                else if (wearingHalfHair)
                {
                    go = SpawnSubItem(attachSlot, entry.Value.defn, "HAIR_FIT");
                }

                if(go != null) 
                {
                    // Hair colors: hb to _Color1, ha to _Color2, and hh to _Color3.
                    mpb.Clear();
                    if (avConfig.characterColors.colors.ContainsKey("hb"))
                    {
                        mpb.AddColor("_Color1", avConfig.characterColors.colors["hb"]);
                    }
                    if (avConfig.characterColors.colors.ContainsKey("ha"))
                    {
                        mpb.AddColor("_Color2", avConfig.characterColors.colors["ha"]);
                    }
                    if (avConfig.characterColors.colors.ContainsKey("hh"))
                    {
                        mpb.AddColor("_Color3", avConfig.characterColors.colors["hh"]);
                    }

                    Renderer[] hairRenderers = go.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in hairRenderers)
                    {
                        r.SetPropertyBlock(mpb);
                    }
                }
            }
            else if (slot == AttachmentSlot.Mask)
            {
                // showingHair gates the mask, not the hair. For example, a hat marked FullNo keeps
                // full hair, but no mask is spawned.
                if (showingHair)
                {
                    SpawnItem(attachSlot, entry.Value.defn);
                    if (WardrobeColorHelper.CheckIfItemHasColor(entry.Value))
                    {
                        if (entry.Value.defn.subCategory == "Mask")
                        {
                            Debug.Log("Coloring Mask: " + WardrobeColorHelper.GetColorOfItem(entry.Value)[0]);
                            SetColorOfAvatarMaterial(AttachmentSlot.Mask, WardrobeColorHelper.GetColorOfItem(entry.Value)[0], WardrobeColorHelper.GetColorOfItem(entry.Value)[1]);
                        }
                    }
                }
            }
            else
            {
                
                // Hat and Gauntlet end up here; only Clothes items with subcategory Hat or Mask
                // get colored.
                SpawnItem(attachSlot, entry.Value.defn);
                if (WardrobeColorHelper.CheckIfItemHasColor(entry.Value))
                {
                    if (entry.Value.defn.category == ItemCategory.Clothes)
                    {
                        if (entry.Value.defn.subCategory == "Hat")
                        {
                            SetColorOfAvatarMaterial(AttachmentSlot.Hat, WardrobeColorHelper.GetColorOfItem(entry.Value)[0], WardrobeColorHelper.GetColorOfItem(entry.Value)[1]);
                        }
                        if (entry.Value.defn.subCategory == "Mask")
                        {
                            Debug.Log("Coloring Mask: " + WardrobeColorHelper.GetColorOfItem(entry.Value)[0]);
                            SetColorOfAvatarMaterial(AttachmentSlot.Mask, WardrobeColorHelper.GetColorOfItem(entry.Value)[0], WardrobeColorHelper.GetColorOfItem(entry.Value)[1]);
                        }
                    }
                }                  
            }                
        }
    }

    /// <summary>
    /// Returns null, spawning nothing, when the current rig has no such slot.
    /// </summary>
    protected GameObject TrySpawnItem(AttachmentSlot slot, ItemDefn item)
    {
        Transform attachSlot = null;
        if (attachmentSlots.TryGetValue(slot, out attachSlot))
        {
            return SpawnItem(attachSlot, item);
        }
        return null;
    }

    /// <summary>
    /// Clears the slot first, then places the bundle asset at the slot's position with local
    /// rotation (0, 0, 90). Returns null if the asset isn't available, and the slot stays cleared.
    /// </summary>
    protected GameObject SpawnItem(Transform slot, ItemDefn item)
    {
        foreach (Transform t in slot)
        {
            Destroy(t.gameObject);
        }

        // A null item only clears the slot; DropItemFromSlot relies on this.
        if (item == null) return null;
        BundleKey bundleKey = ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);
        GameObject hat = BundleManager.Instance.GetSingleAsset<GameObject>(bundleKey);
        if (!hat) return null;
        hat.SetLayerRecursively(this.gameObject.layer);
        Transform hatChild = hat.transform;
        hatChild.transform.parent = slot;
        hatChild.transform.position = slot.position;        
        hatChild.transform.localEulerAngles = new Vector3(0, 0, 90.0f);

        return hat;
    }

    /// <summary>
    /// Like SpawnItem, but it keeps active only the direct children whose names start with
    /// subItemKey and resets their local rotation. The item must not be null.
    /// </summary>
    protected GameObject SpawnSubItem(Transform slot, ItemDefn item, string subItemKey)
    {
        foreach (Transform t in slot)
        {
            Destroy(t.gameObject);
        }

        BundleKey bundleKey = ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);
        GameObject attachment = BundleManager.Instance.GetSingleAsset<GameObject>(bundleKey);
        if (!attachment) return null;
        attachment.layer = this.gameObject.layer;
        Transform attachmentChild = attachment.transform;
        attachmentChild.transform.parent = slot;
        attachmentChild.transform.position = slot.position;
        attachmentChild.transform.localEulerAngles = new Vector3(0, 0, 90.0f);
        if (attachmentChild.childCount > 0)
        {
            foreach (Transform t in attachmentChild)
            {
                t.gameObject.layer = this.gameObject.layer;
                t.localRotation = Quaternion.identity;
                // For example, with key HAIR_FIT, a child HAIR_DEF_A is deactivated while
                // HAIR_FIT_A stays visible.
                if (!t.gameObject.name.StartsWith(subItemKey))
                {
                    t.gameObject.SetActive(false);
                }
            }
        }

        return attachment;
    }

	/// <summary>
	/// Searches the root and its active descendants. When two transforms map to the same slot, the
	/// later one in traversal order wins, and the map isn't cleared here.
	/// </summary>
	protected void ExtractAttachSlots(GameObject root)
	{
		Transform[] allObjects = root.GetComponentsInChildren<Transform>();
		foreach(Transform t in allObjects)
		{
			// Is it an attach slot?
			if(t.name.StartsWith(attachmentName))
			{
				string slotName = t.name.Substring(attachmentName.Length);
				AttachmentSlot slot;
				if(NameToSlot.TryGetValue(slotName, out slot))
				{
					attachmentSlots[slot] = t;
				}
			}
		}
	}

	/// <summary>
	/// Waits each frame with no time limit, and Ready stays false until the asset arrives.
	/// </summary>
	IEnumerator CreateNpcFromBundleCoroutine(string name)
    {
        changingNpc = true;

		BundleKey key = NPCDefn.CreateMediaBundleKey(name);
        BundleManager.Instance.StartDownload(key, RequestType.NPCAvatarBundle, false, false);
        while (!BundleManager.Instance.IsAssetDownloaded(key)) yield return null;
        
        CreateNpcFromBundle(key);
        changingNpc = false;
	}

	/// <summary>
	/// If the asset is missing, logs and keeps the old rig. Otherwise it replaces the rig without
	/// assigning a controller or spawning config items.
	/// </summary>
	protected virtual void CreateNpcFromBundle(BundleKey key)
    {
		GameObject mesh = BundleManager.Instance.GetSingleAsset<GameObject>(key);
		if(mesh == null)
		{
			Debug.LogError("NPC [" + this.name + "] did not load from bundle. You may need to rebundle the NPC in the build manager");
			return;
		}

        // Destroy rig
        if (characterAnim != null)
        {
            Destroy(characterAnim.gameObject);
            locomotion = null;
        }

		mesh.layer = this.gameObject.layer;
		// Unlike ChangePcRig, every descendant gets the avatar layer.
		Transform[] allKids = mesh.GetComponentsInChildren<Transform>();
		foreach(Transform t in allKids) 
		{
			t.gameObject.layer = mesh.layer;
		}

		mesh.transform.parent = this.transform;
		mesh.transform.localPosition = Vector3.zero;
		mesh.transform.localRotation = Quaternion.identity;

		// Extracting attach slots.
		attachmentSlots.Clear();
		ExtractAttachSlots(mesh.gameObject);
		
		// Setting up the component to be driven by an animator.
		characterAnim = mesh.AddComponent<CharacterAnimator>();

		// Configuring locomotion.
		this.locomotion = new Locomotion(characterAnim.animator);
    }

	/// <summary>
	/// onComplete always gets exactly one call: null right away on a null item or a missing
	/// PrimaryWeapon or Gauntlet slot, otherwise the spawned object after CacheAndDo caches the
	/// bundle.
	/// </summary>
	public virtual void HoldItem(ItemDefn item, System.Action<GameObject> onComplete = null)
    {
        bool success = true;
        if (item == null)
        {
            DropAllWeapons();
            success = false;
        }
        else if (!attachmentSlots.ContainsKey(AttachmentSlot.PrimaryWeapon))
        {
            success = false;
        }
        else if (!attachmentSlots.ContainsKey(AttachmentSlot.Gauntlet))
        {
            success = false;
        }
        else
        {
			BundleKey key = ItemDefn.CreateMediaBundleKey(item.key, item.IsGendered, avConfig.gender);

			StartCoroutine(BundleManager.Instance.CacheAndDo(key, delegate ()
			{
                GameObject result;
                 // Matches against the enum name, so subcategory Gauntlet goes to the gauntlet
                 // slot.
                 if (item.subCategory.Equals(AvatarConfig.EquipableSlots.Gauntlet.ToString()))
                {
                    result = SpawnItem(attachmentSlots[AttachmentSlot.Gauntlet], item);
                }
                else if (item.subCategory.Equals("Crafting"))
                {
                    result = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                    result.name = "CraftingHammer";
                }
                else if(item.subCategory.Equals("Pistol"))
                {
                    // A pistol is spawned in both slots, and the gauntlet copy is the one reported
                    // to onComplete.
                    SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                    result = SpawnItem(attachmentSlots[AttachmentSlot.Gauntlet], item);
                }
                else
                {
                    result = SpawnItem(attachmentSlots[AttachmentSlot.PrimaryWeapon], item);
                }

                if (onComplete != null)
				{
					onComplete.Invoke(result);
				}
			}, RequestType.DefaultHighest, false));
		}
		// success stays true on the async path, so the delegate alone makes the callback there.
		if (!success && onComplete != null)
		{
			onComplete.Invoke(null);
		}
	}

	public void DropItemFromSlot(AttachmentSlot slot)
	{
		if (!attachmentSlots.ContainsKey(slot))
		{
			return;
		}

		// A Transform's transform is itself; passing a null item only destroys the slot's
		// children.
		SpawnItem(attachmentSlots[slot].transform, null);
	}

	/// <summary>
	/// Holster slots are left alone.
	/// </summary>
	public void DropAllWeapons()
	{
		DropItemFromSlot(AttachmentSlot.Gauntlet);
		DropItemFromSlot(AttachmentSlot.PrimaryWeapon);
		DropItemFromSlot(AttachmentSlot.OffhandWeapon);
	}

    public void DoLocomotion(float speed, float direction)
    {
        if (locomotion == null)
        {
            return;
        }
        locomotion.Do(speed, direction);
    }

    /// <summary>
    /// Without a rig, the trigger is dropped unless queueUntilLoaded is set; each queued call
    /// starts its own waiting coroutine.
    /// </summary>
    public void PlayAnimation(string animationName, bool queueUntilLoaded = false)
    {
        if (characterAnim == null)
        {
            if (queueUntilLoaded)
            {
                StartCoroutine(QueuedPlayAnimationCoroutine(animationName));
            }
            return;
        }

        characterAnim.animator.SetTrigger(animationName);
    }

    /// <summary>
    /// Needs a rig, like the other clip methods here, since characterAnim isn't checked; actions go
    /// on layer 0.
    /// </summary>
    public void PlayActionAnimation(AnimationClip animationClip, float blendTime)
    {
        characterAnim.PlayAnimationClip(animationClip, "Action", "Action", blendTime, 0);
    }

    public void PlayLoopedActionAnimation(AnimationClip animationClip, float blendTime)
    {
        characterAnim.PlayAnimationClip(animationClip, "LoopedAction", "Looped Action", blendTime, 0);
    }

    public void StopLoopedActionAnimation()
    {
        characterAnim.animator.SetTrigger("StopLoopedAction");
    }

    public void PlayFacialAnimation(AnimationClip animationClip, float blendTime)
    {
        // Facial clips use animator layer 1, so they play over the body layers.
        characterAnim.PlayAnimationClip(animationClip, "FacialAction", "FacialAction", blendTime, 1);
    }
    
    public void ResetFacialAnimation()
    {
        // A zero-length cross-fade switches layer 1 to Neutral immediately.
        characterAnim.animator.CrossFade("Neutral", 0f, 1);
    }

    public void SetAnimatorSpeed(float speed)
    {
        // Unity's bool conversion also treats a destroyed rig as missing.
        if (! characterAnim) return;
        characterAnim.animator.speed = speed;
    }

    public void SetAnimatorBool(string name,bool value)
    {
        if (!characterAnim) return;
        characterAnim.animator.SetBool(name, value);
    }

    /// <summary>
    /// Resumes each frame until a rig exists, then fires the trigger once.
    /// </summary>
    private IEnumerator QueuedPlayAnimationCoroutine(string animationName)
    {
        while (!characterAnim)
        {
            yield return null;
        }
        
        characterAnim.animator.SetTrigger(animationName);
    }

	#endregion
}
