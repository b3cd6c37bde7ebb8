/*
 * Runs one crafting session at a workstation. StartCrafting records the recipe, marks every
 * ingredient as not yet supplied and shows the current one in a thought bubble; for recipes at or
 * above the master level it instead starts a coroutine that feeds item ingredients automatically.
 * The player supplies ingredients by dropping inventory items (OnDrop) or paying aether
 * (RecieveAether). Each accepted ingredient goes into ItemsInPot, is ticked off and moves iterator
 * to the next one. When CheckIfReady passes, InitHammerTime waits for the avatar's hammer
 * animation state and opens a tapping phase: OnClick adds hits, and Update drains them and draws a
 * fill bar, calling Craft once the bar is nearly full.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class CraftingArea : MonoBehaviour
{
	#region Declarations
	/// <summary>
	/// Animator state name that InitHammerTime polls for before hammer time begins.
	/// </summary>
	private const string HammerAnimationName = "ANM__HammerTimeReady";
	private const string IdleAnimationName = "Idle";

	public delegate void ItemRequired(Item.UserItem i);

    /// <summary>
    /// Raised with the bubble's currently shown item whenever a new ingredient is asked for. It
    /// starts with an empty delegate, so it can be invoked without a null check.
    /// </summary>
    public event ItemRequired itemRequired = delegate { };
	/// <summary>
	/// Ingredients placed so far, keyed by item definition key, so each key appears at most once.
	/// Craft passes it to the crafting panel and reads its CUR_Aether entry.
	/// </summary>
	public Dictionary<string, Item.UserItem> ItemsInPot = new Dictionary<string, Item.UserItem>();
	/// <summary>
	/// Completion flag per ingredient of the current recipe; CheckIfReady requires every value to
	/// be true.
	/// </summary>
	public Dictionary<Ingredient, bool> ingredientsTodo = new Dictionary<Ingredient, bool>();

	public Transform handFlurryCreationPoint;
	public GameObject handFlurry;

	public Animator thoughtBubbleAnimator;
	public Spin HammerTimeSpinner;
	public HammerTimeLogoController hammerTimeLogoController;
	public UICraftingPanel craftingPanel;
	public CraftingIngredentController thoughtBubble;
	public GameObject ThoughtBubble1;
	public GameObject ThoughtBubble2;
	public GameObject ThoughtBubble3;
	public GameObject BubbleImage;
	public GameObject HammerTimePanel;
	public GameObject CraftingItemTitle;
	public CraftingCard recipe;
	public GameObject Avatar;
	public VisualAvatar _avatar;
	public TweenScale HammerTween;
	public Animator cameraAnim;
	private float previousFill;
	public Item.ItemDefn customHolding;
	
	
	public GameObject Hammer;

	public VisualAvatar VisualAvatar;

	public float amt = 5f;


	#region Master Crafting Variables
	
	public List<GameObject> masterCogs = new List<GameObject>();

	public float smoothing = 1f;
	public float smoothingCounterin = 5f;
	/// <summary>
	/// Hits lost per second, scaled by the current fill in Update, so a fuller bar drains faster.
	/// </summary>
	public float decayRatePerSecond = 6f;
	
	bool inProcessOfMasterCrafting = false;
		
	/// <summary>
	/// Recipe level from which a recipe counts as master-crafted; masterCrafter compares it with
	/// currentItemCraftingLevel.
	/// </summary>
	private int masterCraftingLevel = 12;
	
	/// <summary>
	/// Parsed from the recipe item's actualLevel attribute in StartCrafting and incremented after
	/// each successful Craft.
	/// </summary>
	public int currentItemCraftingLevel = 0;
	
	private bool holdingHammer = false;
	private bool hasRequiredIngredents = true;
	private GameObject overlay;
	private GameObject aethermeter;
	private GameObject craftingCamera;
	/// <summary>
	/// Hits needed to fill the hammer bar. Start copies the inspector value into resetRequiredHits
	/// so that ItemHasAllIngredents can restore it after a master recipe has lowered it to 5.
	/// </summary>
	public float requiredHits = 10f;
	private float resetRequiredHits = 10f;

	/// <summary>
	/// Added to currentHits on each click during hammer time. With the defaults of 10 required
	/// hits, at least nine clicks are needed (9 × 1.2 = 10.8), and more if decay takes hits back
	/// between clicks.
	/// </summary>
	public float OnHitAmount = 1.2f;
	
	/// <summary>
	/// True at actualLevel 12 or above with the default threshold.
	/// </summary>
	bool masterCrafter
    {
	    get { return currentItemCraftingLevel >= masterCraftingLevel; }
    }
	
	
	#endregion

	/// <summary>
	/// Returns true only when every ingredient is ticked off; an empty dictionary passes. The
	/// unpaid-aether branch only logs and does not change the result.
	/// </summary>
	bool CheckIfReady()
	{
		foreach (var pair in ingredientsTodo)
		{
			if (!pair.Value)
			{
				return false;
			}
		}

		if (AetherPaid == false && recipe.AetherCost > 0)
		{
			Debug.Log("PAY YO AETHER");
		}

		return true;
	}

	/// <summary>
	/// Looked up with GetComponentInChildren on every access, so it follows whichever model is
	/// currently under Avatar. It can be null, which PlayCraftingAnimation and Reset test for.
	/// </summary>
	public Animator anim
	{
		get { return Avatar.GetComponentInChildren<Animator>(); }
	}

	/// <summary>
	/// Set once all ingredients are in. While it is true, further drops and aether are rejected
	/// with a Fail animation; Reset clears it.
	/// </summary>
	public bool isReady
	{
		get;
		private set;
	}

	public int AetherRequirement()
	{
		return recipe.AetherCost;
	}

	/// <summary>
	/// Once aether is paid this reports false without asking the thought bubble.
	/// </summary>
	public bool RequestingAether()
	{
		if (AetherPaid == false)
		{
			return thoughtBubble.RequestingAether();
		}

		return false;
	}
	
	#endregion


	/// <summary>
	/// During the crafting tutorial, the tutorial's intermediary crafting handler is subscribed so
	/// it hears each ingredient request.
	/// </summary>
	void Awake()
    {
		
		if (UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting)
		{
			IntermediaryCrafting intermediaryCrafting = UIGamePanelManager.Instance.TheHUD.UITutorial.intermediaryCrafting;
			itemRequired += i => intermediaryCrafting.ItemRequired(i);
		}
    }

	void Start()
    {
	    // Captured here, before any master recipe overwrites requiredHits.
	    resetRequiredHits = requiredHits;
	    aethermeter = UIGamePanelManager.Instance.TheHUD.UIAetherMeter.gameObject;
	    craftingCamera = craftingPanel.CraftingCamera;
	    if (!_avatar)
	    {
		    _avatar = Avatar.GetComponent<VisualAvatar>();
	    }
	}
	
	public void EnableCollider(bool enable)
    {
	    collider.enabled = enable;
    }
	
	/// <summary>
	/// The hammer item is created and held only the first time; HoldItem's callback stores the
	/// spawned object in Hammer. Later calls only reactivate that object.
	/// </summary>
	private void LoadHammer()
	{	if (!holdingHammer)
		{
			var hammer = new Item.UserItem( "ITM_CraftHammer", 0);
			hammer.defn.subCategory = "Crafting";
				_avatar.HoldItem(hammer.defn, itemObj => Hammer = itemObj);
			holdingHammer = true;
		}
		else
		{
			Hammer.SetActive(true);
		}
	}

	private void unloadHammer()
	{
		if(Hammer)
			Hammer.SetActive(false);
	}

    /// <summary>
    /// AssessCraftingLevel and AssistPlayerFindingInventory must run after recipe is assigned,
    /// because both read recipe.ingredients at iterator, which is rewound to 0 here.
    /// </summary>
    public void StartCrafting(CraftingCard recipe, int craftingLevel)
    {
	    BubbleImage.GetComponent<UIUserItem>().SetItem(null);
		currentItemCraftingLevel = 0;
		// If actualLevel is missing or not a number, TryParse leaves the level at 0, which is
		// never master.
		int.TryParse(recipe.recipeItem.Details.GetAttribute("actualLevel"), out currentItemCraftingLevel);
		hasRequiredIngredents = true;
		iterator = 0;
		ingredientsTodo.Clear();
		ItemsInPot.Clear();
		unloadHammer();
		craftingMusicCondition.TriggerConditionMet();
		// Every ingredient starts unsupplied. Dictionary.Add throws if the recipe yields a
		// duplicate key.
		foreach (Ingredient ingredient in recipe.ingredients)
		{
			ingredientsTodo.Add(ingredient, false);
		}

		if (anim)
		{
			anim.SetTrigger(IdleAnimationName);
		}

		this.recipe = recipe;
		
		AssessCraftingLevel();	
		AssistPlayerFindingInventory();
	}
	
    
	bool _hammerTime;
	/// <summary>
	/// The setter acts only on a real change, and notifies the crafting panel with the hammertime
	/// state only when switching on.
	/// </summary>
	bool hammerTime
	{
		get { return _hammerTime; }
		set { 
			
			if(_hammerTime != value)
			{
				
				if(value == true)
					craftingPanel.CraftingStateChange("hammertime");
				
				_hammerTime = value;
			}
		}
	}
	
	/// <summary>
	/// Master recipes hide the bubble and let RollMasterCrafting supply the ingredients. Otherwise
	/// the ingredient at iterator is shown, and SetThoughtBubble(true) fires itemRequired.
	/// </summary>
	public void AssessCraftingLevel()
	{
		Debug.Log("Calling assess level");
		if (masterCrafter)
		{
			SetThoughtBubble(false);
			StartCoroutine("RollMasterCrafting");
		}
		else
		{
			IngredientItem ingredient = recipe.ingredients[iterator] as IngredientItem;
			thoughtBubble.SetIngredient(recipe.ingredients[iterator], true);

			SetThoughtBubble(true);
		}
	}

	/// <summary>
	/// Hiding also clears the item icon and the weapon icon. Showing outside hammer time reports
	/// the bubble's current item to itemRequired listeners.
	/// </summary>
	public void SetThoughtBubble(bool b)
    {
	    Debug.Log("setting thoughtbubble " + b);
	    thoughtBubbleAnimator.SetBool("Show", b);
	    if (!b)
	    {
		    BubbleImage.GetComponent<UIUserItem>().HideIcon();
		    thoughtBubble.UnsetWeaponIcon();
	    }
	    else if (!hammerTime)
        {
	        itemRequired(BubbleImage.GetComponent<UIUserItem>().UserItem);
        }
    }

	public void ShowIcon()
    {
	    if (!inProcessOfMasterCrafting && !hammerTime)
        {
	        BubbleImage.GetComponent<UIUserItem>().ShowIcon();
        }
    }

	/// <summary>
	/// Applies only to non-master recipes with a level above 0 and at least six filtered inventory
	/// items. It scrolls the inventory to the exact item, or to the sub-category, that the current
	/// ingredient needs.
	/// </summary>
	void AssistPlayerFindingInventory()
	{
		if (UIGamePanelManager.Instance.TheHUD.UIInventory.FilteredItems.Count >= 6 && !masterCrafter && currentItemCraftingLevel > 0)
		{
			if (recipe.ingredients[iterator] is IngredientItem)
			{
				IngredientItem ingredient = recipe.ingredients[iterator] as IngredientItem;
				UIGamePanelManager.Instance.TheHUD.UIInventory.ScrollToItem(ingredient.item);
			}
			else if (recipe.ingredients[iterator] is IngredientItemType)
			{
				IngredientItemType ingredient = recipe.ingredients[iterator] as IngredientItemType;
				UIGamePanelManager.Instance.TheHUD.UIInventory.ScrollToSubCat(ingredient.itemType);
			}
		}
	}

	/// <summary>
	/// Handles each ingredient after 0.3 s. An item ingredient gets an activated cog built from it;
	/// crafting animations are replayed every 0.4 s while the avatar is idle; then the item is
	/// added, and the coroutine ends once the pot is complete. An item-type ingredient scrolls the
	/// inventory to its sub-category and ends the coroutine. Any other ingredient shows the bubble
	/// if aether is still owed.
	/// </summary>
	IEnumerator RollMasterCrafting()
	{
		int count = 0;
		SetThoughtBubble(false);
		for (int i = 0; i < recipe.ingredients.Count; i++)
		{
			Debug.Log("Here in loop. - " + i);
			yield return new WaitForSeconds(0.3f);

			if (recipe.ingredients[i] is IngredientItem)
			{
				MasterCraftingAutomaticCog cog = masterCogs[count].GetComponent<MasterCraftingAutomaticCog>();
				IngredientItem ingredient = recipe.ingredients[count] as IngredientItem;
				Debug.Log("Telling " + count + " of type " + ingredient.item.defn.key);
				cog.gameObject.SetActive(true);
				cog.BuildCog(ingredient.item);
				cog.SetTweenActive();
				while (anim.GetCurrentAnimatorStateInfo(0).IsName(IdleAnimationName))
				{
					yield return new WaitForSeconds(0.4f);
					PlayCraftingAnimation();
				}

				if (AddItemToCraftingPool(ingredient.item))
				{
					yield break;
				}
			}
			else if (recipe.ingredients[i] is IngredientItemType)
			{
				Debug.Log("Breaking coroutine");
				IngredientItemType ingredient = recipe.ingredients[count] as IngredientItemType;
				UIGamePanelManager.Instance.TheHUD.UIInventory.ScrollToSubCat(ingredient.itemType);
				yield break;
			}
			else if (AetherPaid == false && recipe.AetherCost > 0)
			{
				thoughtBubble.SetIngredient(recipe.ingredients[i], true);
				SetThoughtBubble(true);
			}

			count++;
		}
	}


	/// <summary>
	/// Stores the ingredient's pot form of item and ticks off the current ingredient; a repeated
	/// key only logs a warning. It then either finishes, starting hammer time and returning true,
	/// or advances iterator and returns false.
	/// </summary>
	private bool AddItemToCraftingPool(Item.UserItem item)
	{
		var bubbleItem = recipe.ingredients[iterator].CreateItemForPot(item);
		if (!ItemsInPot.ContainsKey(bubbleItem.defn.key))
			ItemsInPot.Add(bubbleItem.defn.key, bubbleItem);
		else
			Debug.LogWarning("Attempting to add an item which already exists in crafting pool.");

		if (ingredientsTodo.ContainsKey(recipe.ingredients[iterator]))
			ingredientsTodo[recipe.ingredients[iterator]] = true;

		if (CheckIfReady())
		{
			Debug.Log("Declaring as ready");
			isReady = true;
			inProcessOfMasterCrafting = false;
			// Stops by name, which matches the string-based StartCoroutine in AssessCraftingLevel.
			StopCoroutine("RollMasterCrafting");
			ItemHasAllIngredents();
			PlayCraftingAnimation();
			return true;
		}

		Debug.Log("iterating crafting");
		IterateCrafting();
		AssistPlayerFindingInventory();

		return false;
	}


	/// <summary>
	/// go is not read; the item comes from InventoryPanelTouchManager's current selection, and
	/// nothing happens when none is selected.
	/// </summary>
	private void OnDrop(GameObject go)
	{
		if (isReady)
		{
			PlayCraftingAnimation("Fail");
			return;
		}
		if (!InventoryPanelTouchManager.Instance.IsItemSelected)
			return;

		var item = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;

		// Any item whose key is already in the pot is rejected, even if the current ingredient
		// would accept it.
		bool alreadyProvided = false;
		foreach (var i in ItemsInPot)
		{
			if (i.Key == item.defn.key)
			{
				alreadyProvided = true;
				Debug.Log("Already provided");
			}
			Debug.Log(i.Key + " " + item.defn.key);
		}
		if (!recipe.ingredients[iterator].UsesItem(item) || alreadyProvided)
		{
			Debug.Log("You've used the wrong ingredient!!!");
			PlayCraftingAnimation("Fail");
			AR_AudioManager.Instance.PlayUIAudio("WrongItem");
			return;
		}	
		PlayCraftingAnimation();
		AddItemToCraftingPool(item);
		AR_AudioManager.Instance.PlayUIAudio("GiveItem", item.defn.soundKey, true, 0f);
		// Deselection happens only on success, so a rejected item stays selected.
		InventoryPanelTouchManager.Instance.Deselect();
	}
	

	/// <summary>
	/// A click first tries to drop the selected item; during hammer time it also counts as a hammer
	/// hit.
	/// </summary>
	void OnClick()
    {
	    OnDrop(null);
	    if (hammerTime)
        {	
			ShowSparks();
	        TweenLighting();
	        hammerTimeLogoController.HammerHit();
	        currentHits += OnHitAmount;
	        anim.SetTrigger("SingleWhack");
			AR_AudioManager.Instance.PlaySound("SND_Crafting_Hammertime-Hit", transform);
		}
	}

	private float currentHits;

	[SerializeField]
	private MusicCondition craftingMusicCondition;
	[SerializeField]
	private MusicCondition hammertimeMusicCondition;
	[SerializeField]
	private MusicCondition successMusicCondition;

	public UISprite fillForeground;

	/// <summary>
	/// Eases the bar toward currentHits / requiredHits and spins the dial with it (a full bar is
	/// −360°). Once the displayed fill reaches 0.98 it crafts. Decay then subtracts fill ×
	/// decayRatePerSecond × deltaTime, clamped at 0: at fill 0.5 and rate 6, that is 3 hits per
	/// second.
	/// </summary>
	void Update()
	{

		if (hammerTime)
		{
			float newFill = (currentHits / requiredHits);
			// The lerp factor is sin(smoothing · π · 0.1). With smoothing 1 that is sin(0.1π) ≈
			// 0.31, so each frame closes about 31% of the gap.
			fillForeground.fillAmount = Mathf.Lerp(fillForeground.fillAmount, newFill, Mathf.Sin(smoothing * Mathf.PI * .1f));
			Vector3 toSin = new Vector3(0,0,fillForeground.fillAmount * 360 * -1);
			HammerTimeSpinner.transform.rotation = Quaternion.Euler(toSin);
			if(fillForeground.fillAmount > 0)
				HammerTween.ResetToBeginning();
			previousFill = newFill;

			// Tests the smoothed, displayed fill rather than the raw hits, so the craft lands a
			// few frames after the decisive hit.
			if(fillForeground.fillAmount >= .98)
			{
				Craft();
				// Clearing hammerTime right after Craft keeps this block from crafting again on
				// the next frame.
				hammerTime = false;
				currentHits = 0;
				fillForeground.fillAmount = 0;
				SetThoughtBubble(false);
			}
			currentHits -= fillForeground.fillAmount * decayRatePerSecond * Time.deltaTime;
			if(currentHits < 0)
				currentHits = 0;
		}
		
		 
		
	}

	void TweenLighting()
	{
		blueLight.ResetToBeginning();
		yellowLight.ResetToBeginning();

		blueLight.PlayForward();
		yellowLight.PlayForward();
	}


	public GameObject FireTrail;
	public GameObject FireMasterTrail;

	public Transform FireSpawnPoint;
	/// <summary>
	/// Levels up to and including masterCraftingLevel get the normal trail tilted randomly within
	/// ±13°. Higher levels get the master trail within ±5°.
	/// </summary>
	void ShowSparks()
	{
		if (currentItemCraftingLevel <= masterCraftingLevel)
		{
			GameObject tempSpark = Instantiate(FireTrail) as GameObject;
			tempSpark.transform.position = FireSpawnPoint.position;
			float rotation = UnityEngine.Random.Range(-13f, 13.0f);
			tempSpark.transform.Rotate(0f , 0f, rotation);
		}
		else
		{
			GameObject tempSpark = Instantiate(FireMasterTrail) as GameObject;
			tempSpark.transform.position = FireSpawnPoint.position;
			float rotation = UnityEngine.Random.Range(-5.0f, 5.0f);
			tempSpark.transform.Rotate(0f, 0f, rotation);
		}
	}

	/// <summary>
	/// Clearing hammerTime stops Update's fill handling; the panel is hidden and hits are zeroed.
	/// </summary>
	public void DisappearHammerPanel()
	{
		hammerTime = false;
		HammerTimePanel.SetActive(false);
		currentHits = 0f;
	}

	/// <summary>
	/// InitHammerTime only enables hammer time after waiting for the animator, so requiredHits, set
	/// below after starting it, is in place before Update reads it.
	/// </summary>
	private void ItemHasAllIngredents()
    {
	    craftingPanel.CraftingStateChange("finishedIngredients");
	    SetThoughtBubble(false);
	    inProcessOfMasterCrafting = false;
	    StartCoroutine(InitHammerTime());
	    
	    if (masterCrafter)
	    {
		    requiredHits = 5;
	    }
	    else
	    {
		    requiredHits = resetRequiredHits;
	    }
    }

    /// <summary>
    /// Clears pending triggers and sets WhackReady, then polls every frame until the animator
    /// reaches the hammer state. If the panel has left the Crafting view by then, hammer time is
    /// torn down and the session reset. Otherwise music, camera, hammer, panel and logo switch
    /// over, the fill starts at 0, and the inventory bar is hidden.
    /// </summary>
    private IEnumerator InitHammerTime()
	{
		var hash = Animator.StringToHash(HammerAnimationName);
		bool waitingForHammertime = true;
		anim.ResetTrigger("Whack");
		anim.ResetTrigger("Assemble");
		anim.SetBool("WhackReady", true);
		anim.ResetTrigger("Fail");
		while (waitingForHammertime)
		{
			var state = anim.GetCurrentAnimatorStateInfo(0);
			if (state.IsName(HammerAnimationName))
				waitingForHammertime = false;
			
			yield return new WaitForEndOfFrame();
		}
		
		anim.ResetTrigger("Fail");

		if (craftingPanel.craftingView != UICraftingPanel.CraftingView.Crafting)
		{
			StopHammerTime();
			Reset();
			yield break;
		}

		hammerTime = true;
		AR_AudioManager.Instance.PlaySound("SND_Crafting_Transition-Hammertime", transform);

		hammertimeMusicCondition.TriggerConditionMet();
		craftingMusicCondition.TriggerConditionFail();

		hammerTimeLogoController.Init();
		HammerTween.Play();
		LoadHammer();
		cameraAnim.SetTrigger("Hammer");
		SetThoughtBubble(true);
		HammerTimePanel.SetActive(true);

		hammerTimeLogoController.ActivateHammerTimeLogoTween(true);
		fillForeground.fillAmount = 0f;
		UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);
	}

	private void StopHammerTime()
	{
		hammerTimeLogoController.ActivateHammerTimeLogoTween(false);
		
		SetThoughtBubble(false);
		unloadHammer();
		HammerTimePanel.SetActive(false);
		UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
		SetThoughtBubble(false);

	}
	
	/// <summary>
	/// Runs the completion steps inside a HammerTime user transaction. It hides the hammer UI and
	/// has the crafting panel craft from ItemsInPot. It raises the level both locally and in the
	/// recipe item's actualLevel attribute, where a missing or unparsable value counts as 0 and
	/// becomes 1. It then reports analytics and quest events. Any exception is logged.
	/// </summary>
	private void Craft()
    {
	    try
	    {
		    Singleton<Requests.RequestManager>.Instance.UserTransactionStack.Start(Singleton<GameCore>.Instance.SmartFox, "HammerTime", null);
		    StopHammerTime();
		    UIHUDPanel hudPanel = UIGamePanelManager.Instance.TheHUD;
		    hudPanel.HideElement(HUDElement.Aether);
	        craftingPanel.SelectedItemTitle.gameObject.SetActive(false);
		    craftingPanel.Craft(recipe, ItemsInPot);
	        craftingPanel.CraftingStateChange("itemrecieve");
	        successMusicCondition.TriggerConditionMet();
	        hammertimeMusicCondition.TriggerConditionFail();
			cameraAnim.SetTrigger("ItemGet");
			PlayCraftingAnimation("Complete");
		    currentItemCraftingLevel++;
		    Item.UserItem item = recipe.recipeItem;
		    XMLNode newDetails = item.Details;
		    int tmpLevel = 0;
		    bool success = Int32.TryParse(newDetails.GetAttribute("actualLevel"), out tmpLevel);
		    newDetails.SetAttribute("actualLevel", (++tmpLevel).ToString());
		    Debug.Log("calling add item" + item.ItemKey + item.Count);
		    Item.ItemManager.Instance.UpdateItem(item.ItemKey, item.Count, newDetails);

		    var itemKey = recipe.item.ItemKey;
		    var category = recipe.item.defn.category;
	        Log.TrackEvent("ItemCraft", new Plist {
	            { "category", category.ToString() },
	            { "key", itemKey }
	        });
		    Log.TrackGA("Item:Craft:" + category + ":" + itemKey);

		    Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.ItemCraft);

		    QuestSystem.QuestEvent e = new QuestSystem.QuestEvent("ItemCrafted", itemKey);
		    QuestSystem.QuestManager.Instance.ProcessEvent(e);

		    Item.UserItem aetherConsumed;
		    // An AetherUsed quest event is raised only when the pot holds aether with a count
		    // above 0.
		    if (ItemsInPot.TryGetValue("CUR_Aether", out aetherConsumed))
		    {
			    if (aetherConsumed.Count > 0)
			    {
				    e = new QuestSystem.QuestEvent("AetherUsed", itemKey);
				    e.parameters["amount"] = aetherConsumed.Count;
				    QuestSystem.QuestManager.Instance.ProcessEvent(e);
			    }
		    }

		    Singleton<Requests.RequestManager>.Instance.UserTransactionStack.End("HammerTime");
	    }
	    catch (Exception e)
	    {
		    Debug.LogError("Failed to complete hammer time: " + e);
	    }
    }

	/// <summary>
	/// Rebuilds the progress dictionaries with every ingredient unticked, rewinds iterator, clears
	/// the aether payment, hides the hammer and resets animator triggers. recipe must already be
	/// set, because recipe.ingredients is read.
	/// </summary>
	public void Reset()
    {
	    ItemsInPot = new Dictionary<string, Item.UserItem>();
	    ingredientsTodo = new Dictionary<Ingredient, bool>();
	    if (recipe.ingredients != null)
	    {
		    for (int i = 0; i < recipe.ingredients.Count; i++)
		    {
			    ingredientsTodo.Add(recipe.ingredients[i], false);
		    }
	    }

	    isReady = false;

	    iterator = 0;
	    AetherPaid = false;
	    unloadHammer();
	    if(anim != null)
	    {
		    anim.SetTrigger("Reset");
			anim.ResetTrigger("SingleWhack");
			anim.ResetTrigger("Whack");
			anim.ResetTrigger("Assemble");
	    }
    }
	
	
	private int iterator = 0;
	/// <summary>
	/// Advances to the next ingredient; for non-master recipes the bubble shows it and itemRequired
	/// announces it.
	/// </summary>
	public void IterateCrafting()
	{
		iterator++;
		if (!masterCrafter)
		{
			thoughtBubble.SetIngredient(recipe.ingredients[iterator], false);
			itemRequired(BubbleImage.GetComponent<UIUserItem>().UserItem);
		}
	}

	public bool AetherPaid = false;
	
	/// <summary>
	/// Accepts aether only if the current ingredient uses a CUR_Aether item of this amount. Unlike
	/// AddItemToCraftingPool, the Add here throws if the pot already holds that key.
	/// </summary>
	public void RecieveAether(int amount)
    {
	    if (isReady)
	    {
		    PlayCraftingAnimation("Fail");
		    return;
	    }

	    var aetherItem = new Item.UserItem("CUR_Aether", amount);
	    if (!recipe.ingredients[iterator].UsesItem(aetherItem))
	    {
		    Debug.Log("You've used the wrong ingredient!!!");
			PlayCraftingAnimation("Fail");
		    return;
	    }	
	    var bubbleItem = recipe.ingredients[iterator].CreateItemForPot(aetherItem);
	    ItemsInPot.Add(bubbleItem.defn.key, bubbleItem);
	    if(ingredientsTodo.ContainsKey(recipe.ingredients[iterator]))
	        ingredientsTodo[recipe.ingredients[iterator]] = true;
	    if (CheckIfReady())
	    {
	        isReady = true;
	        Debug.Log("ItemCraftable");
		    ItemHasAllIngredents();
		    
	    }
	    else
	    {
	        IterateCrafting();
	    }
    }

    /// <summary>
    /// An empty name picks Whack or Assemble at random and spawns a hand flurry at the creation
    /// point. A given name, such as Fail or Complete, only fires that trigger.
    /// </summary>
    public void PlayCraftingAnimation(string name = "")
    {
        if (!anim) return;

	    if (string.IsNullOrEmpty(name))
	    {
		    name = UnityEngine.Random.value > .5f ? "Whack" : "Assemble";
		    var handFlurryGO = Instantiate(handFlurry) as GameObject;
		    handFlurryGO.transform.parent = handFlurryCreationPoint;
		    handFlurryGO.transform.localPosition = Vector3.zero;
	    }
		anim.SetTrigger(name);	    
    }

    /// <summary>
    /// Gives back recipe.AetherCost, rounded to a whole number, to the player's aether, but only
    /// when AetherPaid is set.
    /// </summary>
    public void AssessIfPlayerShouldBeRefunded()
    {
		if (AetherPaid == true)
		{
			var aetherItem = Item.ItemManager.Instance.Aether;
			var count = Mathf.RoundToInt(recipe.AetherCost);
		    Item.ItemManager.Instance.AddItem(aetherItem.ItemKey, count);
		}
    }

	/// <summary>
	/// Fails all three music conditions, leaving no crafting music active.
	/// </summary>
	public void StopAllCraftingMusic()
	{
		craftingMusicCondition.TriggerConditionFail();
		hammertimeMusicCondition.TriggerConditionFail();
		successMusicCondition.TriggerConditionFail();
	}

	public TweenColor blueLight;
	public TweenColor yellowLight;
}
