/*
 * Maps a sorted, filtered list of inventory items onto a pool of cog segments placed around a
 * radial scroll view, treated as a ring of 36 slots of 10 degrees each. Items come from
 * ItemManager, narrowed by Filters and the HUD mode. BuildInventoryItemsOnScreen fills the cogs
 * around the middle cog. As the ring turns, DegreeShift turns the angle into a new middle slot and
 * refills the cogs that come into range, and HideOffscreenCogs deactivates cogs far from the
 * middle. The ScrollTo and PageShift methods push momentum into the scroll view from coroutines;
 * SetFrustum blocks movement at the list ends and Bounce plays a short overshoot tween. Item
 * changes only set a flag, and Update then rebuilds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Item;
using Requests;

public class UIInventoryBarController : UIHUDElement{

	/// <summary>
	/// Orders items by category name, then by subCategory when both items have one, then by
	/// orderValue ascending, then by name; an item with an empty subCategory gives subComp 0 and so
	/// falls straight through to orderValue.
	/// </summary>
	private class SortMethod : IComparer<UserItem>{
		public int Compare(UserItem a, UserItem b){
            // Categories are compared as strings, so the order follows the enum names
            // alphabetically, not their numeric values.
            int catComp = String.Compare(a.defn.category.ToString(),b.defn.category.ToString());
            if(catComp == 0){
                int subComp = 0;
                if(!string.IsNullOrEmpty(a.defn.subCategory) && !string.IsNullOrEmpty(b.defn.subCategory))
                    subComp = String.Compare(a.defn.subCategory, b.defn.subCategory);
                if(subComp == 0){
                    if(a.defn.orderValue < b.defn.orderValue)
                        return -1;
                    else if(a.defn.orderValue > b.defn.orderValue)
                        return 1;
                    else
                        return String.Compare(a.defn.name,b.defn.name);
                }
                else
                    return subComp;
            }
            else
                return catComp;
		}
	}
    private const int PointOfCreationRHS = 6;
    private const int PointOfCreationLHS = 33;

    private const int TRUSTED_OFFSET = 5; //how many +/- cogs forward and back are immediately trusted to be the selected item... 

    /// <summary>
    /// 36 slots over 360 degrees gives 10 degrees per slot; DegreeShift divides by 10 and
    /// MoveScrollviewToPosition multiplies by 10.
    /// </summary>
    private const int TOTAL_SLOTS = 36;
    /// <summary>
    /// Lists with at most this many items are laid out statically and the scroll view is locked;
    /// larger lists fill this many cogs on each side of the middle.
    /// </summary>
    private const int ON_SCREEN_SLOTS = 5;

	public float cogSpinRate = 7f;
	/// <summary>
	/// Set by OnItemChange and consumed in Update, so several item changes within one frame cause a
	/// single rebuild.
	/// </summary>
	private bool needToRefresh = false;

	/// <summary>
	/// Each cog's itemListIndex is a position in this list, so the list must be rebuilt before the
	/// cogs are filled.
	/// </summary>
	public List <UserItem> FilteredItems;
	public List <ItemCategory> Filters;

	public List<Transform> CogsPoints;
	public InventoryCogSegment cogSegment;
	private List<InventoryCogSegment> cogsPool;

    /// <summary>
    /// Creates the pool on first access, so any method can use it before Start has run.
    /// </summary>
    private List<InventoryCogSegment> CogsPool
    {
        get
        {
            if (cogsPool == null)
            {
                InitialiseCogSegments();
            }

            return cogsPool;
        }
    }
	public bool isLocked = false;

	public ScrollViewRadial scrollViewRadial;
	public InventoryPanelFilter inventoryPanelFilter;
	public Collider dragScrollViewCollider;

	public GameObject leftScroll;
	public GameObject rightScroll;

	/// <summary>
	/// Slot number from 0 to 35 derived from the current scroll angle.
	/// </summary>
	public int currentRotationCenterPoint = 0;
	/// <summary>
	/// Pool index of the cog at the centre; UpdateMiddleIndex also stores that cog's item key.
	/// </summary>
	public int currentMiddleCogIndex = 0;

	/// <summary>
	/// Momentum per step; ForceRotation scales it by how many cogs away the target is.
	/// </summary>
	private float moveAmount = 0.28f;
	/// <summary>
	/// Guard that stops a second ForceRotation from starting while one is still running.
	/// </summary>
	private bool CenterCoroutineRunning = false;

	public bool hideInventoryBarOverride = false;

	//InventoryBarController NGUI set-up stuff
	public TweenRotation InventoryPanelTweener;

	public bool isVisible = true;

	/// <summary>
	/// -1 means "not captured yet"; Bounce reads the tweener's configured duration once and keeps
	/// it as the base for stacked bounces.
	/// </summary>
	float tweenerDuration = -1;

    /// <summary>
    /// Subscribes in Awake so item changes made before Start are still caught; OnDestroy only
    /// unsubscribes while the ItemManager still exists.
    /// </summary>
    private void Awake()
    {
        ItemManager.Instance.ItemChangedEvent.Subscribe(OnItemChange);
    }

	void Start () {
		isLocked = false;
		RefreshItems ();
	}

	void Update () {
		// Rebuilds with the position treated as established, so the stored middle item stays
		// centred, and then updates the bar's visibility.
		if(needToRefresh){
            BuildInventoryItemsOnScreen(true);
			RefreshItems ();
			needToRefresh = false;
		}
	}

	void OnDestroy()
    {
        if (ItemManager.Exists)
        {
            ItemManager.Instance.ItemChangedEvent.Unsubscribe(OnItemChange);
        }
    }

	/// <summary>
	/// Turns the ring toward an item, either by a small momentum nudge or by a jump; the item comes
	/// from one of the FindSwivelPoint overloads.
	/// </summary>
	IEnumerator ForceRotation(UserItem ItemKey){
		
		// A null item means FindSwivelPoint found no match; with fewer than five items the view is
		// locked, so there is nothing to turn.
		if(CenterCoroutineRunning || ItemKey == null || FilteredItems.Count < ON_SCREEN_SLOTS)
			yield break;
		
		CenterCoroutineRunning = true;
		scrollViewRadial.mShouldMove = true;

		// CheckTrustedCogs returns an offset from 0 to 9 in a window that starts five cogs before
		// the middle, so offset minus 5 is the signed distance in cogs.
		if(CheckTrustedCogs(ItemKey.defn.key) >= 0){
				int cogTransform = CheckTrustedCogs(ItemKey.defn.key);
				Debug.Log("Item exists in immediate scrollview; move amount = " + (cogTransform - TRUSTED_OFFSET) + " i = " + cogTransform);
				// Example: offset 7 gives a distance of 2 and a momentum x of 0.28 * 2 * -1 =
				// -0.56.
				scrollViewRadial.currentMomentum = new Vector3(moveAmount * (cogTransform - TRUSTED_OFFSET) * -1, 0,0);
                AR_AudioManager.Instance.PlayUIAudio("InventoryScroll", string.Empty, false, 0);
		}
		else{
			// The item is outside the window, so its list position is compared with the middle
			// cog's item to choose a direction; equal positions give 0 and nothing moves.
			int targetIndex = FilteredItems.IndexOf(ItemKey); //Grab new middle
			int currentIndex = FilteredItems.IndexOf(CogsPool[currentMiddleCogIndex].uiUserItem.UserItem); //Grab old middle
			float direction = 0;

			if(targetIndex < currentIndex)
				direction = 1;
			else if(targetIndex > currentIndex)
				direction = -1;

			// Jumps only when the scroll view is not already blocked in that direction.
			if(direction > 0 && !scrollViewRadial.restrictClockwiseMovement || direction < 0 && !scrollViewRadial.restrictCounterClockwiseMovement){
				Debug.Log("Item does not exist in immediate scrollview. Performing jump on scrollview to " + targetIndex);

				// Stops SetFrustum from blocking movement while the ring spins through the jump.
				disableFrustrum = true;
				scrollViewRadial.restrictClockwiseMovement = false;
				scrollViewRadial.restrictCounterClockwiseMovement = false;

				// For target 20 this gives item 15; getNextItemIndex does not wrap, so a small
				// target can give a negative index, which UpdateCogSegment shows as an empty cog.
				int itemIndex = getNextItemIndex(targetIndex, -1,ON_SCREEN_SLOTS);

				// Seeds the cog five slots ahead of the middle, so that as the ring turns,
				// DegreeShift continues the item sequence from this seeded index.
				UpdateCogSegment(getNextCogIndex(currentMiddleCogIndex,1,ON_SCREEN_SLOTS),itemIndex);

				scrollViewRadial.currentMomentum = new Vector3(moveAmount * -10, 0,0);
                AR_AudioManager.Instance.PlayUIAudio("InventoryScroll", string.Empty, false, 0);

				// Blocking is re-enabled only after the jump momentum has had 0.2 seconds to act.
				yield return new WaitForSeconds(0.2f);
				disableFrustrum = false;
			}
		}
		// Both paths end here, so cog visibility is updated and the guard released even when no
		// movement was applied.
		HideOffscreenCogs();
		CenterCoroutineRunning = false;
		yield break;
	}

	UserItem FindSwivelPoint(ItemCategory switchType){
		for(int i = 0; i < FilteredItems.Count; i++){
			ItemCategory ic = FilteredItems[i].defn.category;
			if(ic == switchType){
				return FilteredItems[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Matches on defn.name and returns the filtered list's own instance, so ForceRotation's
	/// IndexOf finds it.
	/// </summary>
	UserItem FindSwivelPoint(UserItem item){
		for (int i = 0; i < FilteredItems.Count; i++) {
			if(FilteredItems[i].defn.name == item.defn.name){
				return FilteredItems[i];
			}
		}
		return null;
	}

	/// <summary>
	/// With isCategory true this matches defn.subCategory; with false it matches defn.key.
	/// </summary>
	UserItem FindSwivelPoint(string s, bool isCategory = true){
		if(isCategory){
			for(int i = 0; i < FilteredItems.Count; i++){
				if(FilteredItems[i].defn.subCategory == s){
					return FilteredItems[i];
				}
			}
		}
		else{
			for(int i = 0; i < FilteredItems.Count; i++){
				if(FilteredItems[i].defn.key == s){
					return FilteredItems[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Disables the scroll view, the drag component on each cog and the arrow objects together;
	/// BuildInventoryItemsOnScreen locks the view for short lists and unlocks it for long ones.
	/// </summary>
	public void LockScrollview(bool state = true){
		isLocked = state;
		scrollViewRadial.enabled = !isLocked;

		for (int i = 0; i < CogsPool.Count; i++) {
			if(CogsPool[i].DragScrollViewRadial != null){
				CogsPool[i].DragScrollViewRadial.enabled = !isLocked;
			}
		}
		if(leftScroll)
			leftScroll.SetActive(!isLocked);
		if(rightScroll)
			rightScroll.SetActive(!isLocked);
	}

	/// <summary>
	/// The middle index is stored before rotating, so the centred item's key is recorded in
	/// ItemManager.
	/// </summary>
	public void MoveScrollviewToPosition(int position){
		UpdateMiddleIndex(position);
		// Integer arithmetic before the float assignment: position 2 gives 2 * 360 / 36 = 20
		// degrees.
		float rotation = position *360/ TOTAL_SLOTS;
		scrollViewRadial.transform.eulerAngles = new Vector3 (0, 0, rotation);
	}

	public void ScrollToType(ItemCategory type){
		UserItem item = FindSwivelPoint(type);
		StartCoroutine(ForceRotation(item));
	}

	public void ScrollToItem(string UserItemKey){
		UserItem item = FindSwivelPoint(UserItemKey,false);
		StartCoroutine(ForceRotation(item));
	}

	public void ScrollToItem(UserItem item){
		UserItem item2 = FindSwivelPoint(item);
		StartCoroutine(ForceRotation(item2));
	}

	public void ScrollToSubCat(string cat){
		UserItem item = FindSwivelPoint(cat,true);
		StartCoroutine(ForceRotation(item));
	}

	public void PageShiftScrollViewLeft(){
		StartCoroutine(ScrollInDirection(1,7, true));
	}
	public void PageShiftScrollViewRight(){
		StartCoroutine(ScrollInDirection(-1,7, true));
	}

	public void PageShiftScrollViewRightMany(){
		StartCoroutine(ScrollInDirection(1,20));
	}

	/// <summary>
	/// Creates one cog per CogsPoints entry, so a cog's pool index is its slot on the ring used by
	/// the wrapping index helpers.
	/// </summary>
	private void InitialiseCogSegments()
	{
		cogsPool = new List<InventoryCogSegment> ();

		for (int i = 0; i < CogsPoints.Count; i++) {
            InventoryCogSegment cog = Instantiate(cogSegment, CogsPoints[i].position, CogsPoints[i].rotation) as InventoryCogSegment;
            // Parents the cog to its point so it turns with the scroll view, then resets its scale
            // to one.
            cog.transform.parent = CogsPoints[i];
			cog.transform.localScale = Vector3.one;
			cogsPool.Add(cog);
		}
	}

	public event EventHandler rotationChanged;

	/// <summary>
	/// Takes the scroll angle in degrees, moves the middle cog to the matching slot, and rewrites
	/// the cogs that enter the range five slots beyond it.
	/// </summary>
	public void DegreeShift(float f){
		if(FilteredItems.Count < ON_SCREEN_SLOTS)
		return;
		
		int OldMiddleCogIndex = currentMiddleCogIndex;
		int result;
		
		// Example: 37.5 degrees gives floor(3.75) = 3.
		if(f ==0 || f ==360)
			result = 0;
		else
			result = Mathf.FloorToInt(f / 10);
		
		// Angles from 360 up to 370 would give 36, so that result wraps back to slot 0.
		if (result == TOTAL_SLOTS)
			result = 0;
		
		currentRotationCenterPoint = result;
		UpdateMiddleIndex(result);

		int direction = 0;
		int amountToScroll = 0;
		// Returns the shortest way round the ring, so turning from slot 35 to slot 0 counts as one
		// step forward.
		direction = getDirection(OldMiddleCogIndex, currentMiddleCogIndex, out amountToScroll);

		if(direction != 0){
			// Starts from the edge cog five slots past the old middle, whose item index is already
			// correct, and continues the sequence from there.
			int currentCogSegmentIndex = getNextCogIndex(OldMiddleCogIndex,direction,ON_SCREEN_SLOTS);
			int endPoint = getNextCogIndex(currentCogSegmentIndex, direction, amountToScroll);
			// An empty cog still keeps its out-of-range itemListIndex, so the sequence stays
			// continuous past the ends of the list.
			int currentItemsIndex = CogsPool[currentCogSegmentIndex].itemListIndex;

			UpdateCogSegment(currentCogSegmentIndex, currentItemsIndex);
			// Example: middle moves from 3 to 4, so start cog 8 with item i, end cog 9, and the
			// loop writes item i+1 into cog 9.
			while(endPoint != currentCogSegmentIndex){
				currentCogSegmentIndex = getNextCogIndex(currentCogSegmentIndex, direction,1);
				currentItemsIndex = getNextItemIndex(currentItemsIndex, direction,1);
				UpdateCogSegment(currentCogSegmentIndex, currentItemsIndex);
			}
			HideOffscreenCogs();
		}
	}

	private int getDirection(int startIndex, int endIndex){
		int ignore = 0;
		return getDirection(startIndex, endIndex, out ignore);
	}
	/// <summary>
	/// Returns +1, -1 or 0 and the step count the shorter way round the 36 slots.
	/// </summary>
	private int getDirection(int startIndex, int endIndex, out int distance){
		int direction = 0;
		distance = 0;
		
		int delta = endIndex - startIndex;
		distance = Math.Abs(delta);
		if(delta >0)
			direction = 1;
		else if(delta < 0)
		{
			direction = -1;
		}
		
		// Example: from 34 to 1 the delta is -33, which is more than 18, so the direction flips to
		// +1 and the distance becomes 36 - 33 = 3.
		if(Math.Abs(delta) > TOTAL_SLOTS/2 ){
			direction*=-1;
			distance = Math.Abs(TOTAL_SLOTS - Math.Abs(delta));
		}
		
		return direction;
	}

	/// <summary>
	/// Replaces the filters and rebuilds; when a middle item key is stored, the rebuild is treated
	/// as established so that item is centred again.
	/// </summary>
	public void SetFilters(List<ItemCategory> filters){
		Filters = filters;
		RefreshFilteredItemsFromInventory();

		if(string.IsNullOrEmpty(ItemManager.Instance.middleInventoryItemKey))
			BuildInventoryItemsOnScreen();
		else
			BuildInventoryItemsOnScreen(true);
		RefreshItems ();
	}

	public void HideInventoryBarOverride(bool Hide = true){
		hideInventoryBarOverride = Hide;
		RefreshItems();
	}

	/// <summary>
	/// Shows the bar only when the filtered list has at least one item.
	/// </summary>
	public override void Show ()
	{
		if(FilteredItems.Count >= 1)
			base.Show();
	}

	/// <summary>
	/// The override always wins; otherwise the bar is shown only with items, a UI camera, a visible
	/// HUD and a mode other than MissionBoard.
	/// </summary>
	public void RefreshItems()
	{
		if (hideInventoryBarOverride) 
		{
			UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar);
			return;
		}

		// Checks that TheHUD exists before reading IsShowing.
		bool IsHUDShowing = UIGamePanelManager.Instance.TheHUD && UIGamePanelManager.Instance.TheHUD.IsShowing;
		
		if (FilteredItems.Count >= 1 && UIGamePanelManager.Instance.theUICamera 
			&& IsHUDShowing && UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.MissionBoard) {
			UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);
		} else {
			UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar);
		}
	}
	
	/// <summary>
	/// Scans ten cogs starting five before the middle, wrapping at 36, and returns the position
	/// within that window of the first cog showing the key, or -1 if none does.
	/// </summary>
	private int CheckTrustedCogs(string itemName)
	{
		// Example: middle 2 gives start 33, so cogs 33, 34, 35 and 0 to 6 are checked.
		int startCheck = currentMiddleCogIndex - TRUSTED_OFFSET; //5
		if(startCheck <0){
			startCheck = TOTAL_SLOTS+startCheck;
		}
		int endCheck = startCheck + ON_SCREEN_SLOTS*2 - 1;
		if(endCheck > TOTAL_SLOTS){
			endCheck -= TOTAL_SLOTS;
		}
		
		int count = 0;
		int maxCount = ON_SCREEN_SLOTS*2;
		while(count < maxCount){
			if(startCheck == TOTAL_SLOTS){
				startCheck = 0;
			}
			if(FilteredItems.Count >= startCheck && //this is to prevent an out of range exception.
			   CogsPool[startCheck].itemListIndex >= 0 &&  
			   CogsPool[startCheck].itemListIndex < FilteredItems.Count && 
			   FilteredItems[CogsPool[startCheck].itemListIndex].defn.key == itemName){
				return count;
			}
			count++;
			startCheck++;
		}
		
		return -1;
	}

	/// <summary>
	/// Searches the pool for a cog whose item key matches and returns that cog's GameObject, or
	/// null if none matches.
	/// </summary>
	public GameObject CheckTrustedCogsForItem(string itemName){
		for(int i = 0; i < (CogsPool.Count-1); i++){
			if(CogsPool[i].itemListIndex < FilteredItems.Count &&
				FilteredItems.ElementAtOrDefault(CogsPool[i].itemListIndex) != null &&
				FilteredItems[CogsPool[i].itemListIndex].defn.key == itemName){
				return CogsPool[i].gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps only items that have a definition, a category in Filters, a count above zero and are
	/// not hidden, and then sorts them with SortMethod.
	/// </summary>
	private List<UserItem> RefreshFilteredItemsFromInventory()
	{
		// Filters must be assigned first, as SetFilters does; a null list is only logged here.
		if(Filters == null)
			Debug.LogError("You need filters setup before you call RefreshFilters");

		FilteredItems = ItemManager.Instance.UserItemsToList().Where(x => x.defn != null && Filters.Contains(x.defn.category) && x.Count > 0
		                                                             && !x.defn.isHidden).ToList ();
		FilteredItems.Sort(new SortMethod());
		
		// In Battle mode only items with a BattleBehaviour remain, and the sorted order is
		// reversed.
		if(UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Battle)
		{
			FilteredItems.RemoveAll (x => x.defn == null || x.defn.BattleBehaviour == null);
			FilteredItems.Reverse();
		}
		// In Crafting mode Functional items are removed, except the one with this key.
		if(UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Crafting)
		{
			FilteredItems.RemoveAll (x => x.defn.category == ItemCategory.Functional &&
			                         x.defn.key != "ITM_ZepplinRadio");
		}
		

		return FilteredItems;
	}

	/// <summary>
	/// Refreshes the list, resets every cog, then lays items out either as a fixed short row or as
	/// a window around a middle item.
	/// </summary>
	public void BuildInventoryItemsOnScreen(bool ScrollviewPositionEstablished = false)
	{
		RefreshFilteredItemsFromInventory();

		scrollViewRadial.restrictClockwiseMovement = false;
		scrollViewRadial.restrictCounterClockwiseMovement = false;

		//clean up inventory
		for(int j = 0; j < CogsPool.Count; j++){
			CogsPool[j].CogLink.SetActive(true);
			CogsPool[j].ResetIndexStatus();
		}

		// Short list: items go into cogs 0 to n-1 and the ring is rotated to the middle one; for
		// example, 3 items give position 1, which is 10 degrees.
		if(FilteredItems.Count <= ON_SCREEN_SLOTS)
		{
			int index = 0;
			int FilteredIndex = 0;
			int middleIndex = FilteredItems.Count/2;
			while(FilteredIndex < FilteredItems.Count){
				UpdateCogSegment(index,FilteredIndex);
				FilteredIndex++;
				index = getNextCogIndex(index, 1, 1);
			}

			MoveScrollviewToPosition(middleIndex);

			for(int j = FilteredItems.Count; j < CogsPool.Count; j++)
			{
				CogsPool[j].CogLink.SetActive(false);
			}

			// Locking here also hides the arrows, and the filter panel is hidden for short lists.
			LockScrollview();
			inventoryPanelFilter.gameObject.SetActive(false); 
		}
		else{
			LockScrollview(false);
			int middleFilteredIndex = 0;
			// Centres on the stored middle item, or on item 2 if its key is not in the list; the
			// middle cog index itself is left unchanged.
			if(ScrollviewPositionEstablished){
				if(!string.IsNullOrEmpty(ItemManager.Instance.middleInventoryItemKey)){
					for(int j = 0; j < FilteredItems.Count; j++){
						if(FilteredItems[j].ItemKey == ItemManager.Instance.middleInventoryItemKey){
							// When the stored item is last or second to last, the centre is moved
							// back; with 10 items, index 9 becomes 7 and index 8 becomes 7.
							if(j+1 == FilteredItems.Count){
								j-=2;
							}
							else if(j+2 == FilteredItems.Count){
								j-=1;
							}
							middleFilteredIndex = j;
							ScrollviewPositionEstablished = true;
							currentRotationCenterPoint = middleFilteredIndex;
							break;
						}
						else{
							currentRotationCenterPoint = 2;
							middleFilteredIndex = 2; //keep going around
						}
					}
				}
			}
			else{
				// A fresh layout puts the middle at cog 2 and item 2, unless the stored key is
				// found, in which case that item becomes the middle.
				currentMiddleCogIndex = 2;
				middleFilteredIndex = 2; //keep going around
				if(!string.IsNullOrEmpty(ItemManager.Instance.middleInventoryItemKey)){
					for(int j = 0; j < FilteredItems.Count; j++){
						if(FilteredItems[j].ItemKey == ItemManager.Instance.middleInventoryItemKey){
							middleFilteredIndex = j;
							ScrollviewPositionEstablished = true;
							break;
						}
					}
				}
				else{
					ScrollviewPositionEstablished = false;
				}
			}

			// Steps back five items so filling starts five before the middle item; negative
			// indexes become empty cogs.
			middleFilteredIndex = getNextItemIndex(middleFilteredIndex, -1 ,ON_SCREEN_SLOTS);

			// Fills the 11 cogs from five before the middle to five after it, wrapping round the
			// ring.
			int curCogIndex = getNextCogIndex(currentMiddleCogIndex,-1,ON_SCREEN_SLOTS);
			int endCogIndex = getNextCogIndex(currentMiddleCogIndex,1,ON_SCREEN_SLOTS);

			// The loop keeps going while the end is ahead of or level with the current cog; once
			// the end cog is written, the next cog lies behind it and the direction turns -1.
			while(getDirection(curCogIndex, endCogIndex) >= 0){
				UpdateCogSegment(curCogIndex, middleFilteredIndex);
				curCogIndex = getNextCogIndex(curCogIndex, 1, 1);
				middleFilteredIndex = getNextItemIndex(middleFilteredIndex, 1, 1);
			}

			HideOffscreenCogs();
			// Rotates to slot 2 only when no stored middle item was found.
			if(!ScrollviewPositionEstablished){
				MoveScrollviewToPosition(2);
			}
			inventoryPanelFilter.gameObject.SetActive(inventoryPanelFilter.CheckWhatFiltersShouldBeAvailable()); 
		}
	}

	/// <summary>
	/// Empty cogs are hidden; cogs holding an item stay active when they are within five slots of
	/// the middle.
	/// </summary>
	private void HideOffscreenCogs()
	{
	 	for(int i = 0; i < CogsPool.Count; i++)
		{
			if(CogsPool[i].HasItem())
			{
				// Near the wrap, cogs 32 to 35 and 0 to 4 are treated as next to each other
				// whenever the middle is in the other end's range.
				if( TOTAL_SLOTS - i < ON_SCREEN_SLOTS && currentMiddleCogIndex < ON_SCREEN_SLOTS || TOTAL_SLOTS - currentMiddleCogIndex < ON_SCREEN_SLOTS && i < ON_SCREEN_SLOTS) {
					CogsPool[i].CogLink.SetActive(true);
				}
				else if(i - currentMiddleCogIndex > ON_SCREEN_SLOTS || currentMiddleCogIndex - i > ON_SCREEN_SLOTS) {
					CogsPool[i].CogLink.SetActive(false);
				}
				else {
					CogsPool[i].CogLink.SetActive(true);
				}
			}
			else
			{
				CogsPool[i].CogLink.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A valid index shows the item and records both indexes; any other index clears and hides the
	/// cog but still stores the index, which DegreeShift continues from.
	/// </summary>
	public void UpdateCogSegment(int cogSegmentIndex, int itemsIndex)
	{
        if (itemsIndex >= 0 && itemsIndex < FilteredItems.Count)
        {
            CogsPool[cogSegmentIndex].CogLink.SetActive(true);
            CogsPool[cogSegmentIndex].uiUserItem.SetItem(FilteredItems[itemsIndex], false, false, RequestType.UITextureBundleCritical);
            CogsPool[cogSegmentIndex].itemListIndex = itemsIndex;
            CogsPool[cogSegmentIndex].cogSegmentIndex = cogSegmentIndex;
            CogsPool[cogSegmentIndex].ResetIndexStatus();
           	
			// The first and last flags are set after ResetIndexStatus, so they follow this item's
			// position in the list.
			if(itemsIndex == 0){
				CogsPool[cogSegmentIndex].firstElement = true;
			}
			if(itemsIndex == FilteredItems.Count - 1){
				CogsPool[cogSegmentIndex].lastElement = true;
			}
        }
        else
        {
            CogsPool[cogSegmentIndex].uiUserItem.SetItem(null, false, false, RequestType.UITextureBundleCritical);
            CogsPool[cogSegmentIndex].itemListIndex = itemsIndex;
            CogsPool[cogSegmentIndex].CogLink.SetActive(false);
        }
	}
		
	public void BounceLeft(bool stackBounces = false)
	{
		Bounce(-1, stackBounces);
	}

	public void BounceRight(bool stackBounces = false)
	{
		Bounce(1, stackBounces);
	}

	/// <summary>
	/// Plays a 10-degree overshoot tween from the current angle, or extends a running tween that is
	/// less than halfway through when stacking is allowed.
	/// </summary>
	private void Bounce(int direction, bool stackBounces){
		// Captures the configured duration once, because stacked bounces change the tweener's
		// Duration.
		if(tweenerDuration < 0)
			tweenerDuration = InventoryPanelTweener.Duration;

		if(!InventoryPanelTweener.enabled){
			InventoryPanelTweener.from = scrollViewRadial.transform.rotation.eulerAngles;
			InventoryPanelTweener.to = InventoryPanelTweener.from;
			InventoryPanelTweener.to.z += 10 * direction;
			InventoryPanelTweener.Duration = tweenerDuration;
			InventoryPanelTweener.ResetToBeginning();
			InventoryPanelTweener.PlayForward();
		}
		else if(stackBounces && InventoryPanelTweener.tweenFactor < 0.5){
			float reduction = 0.5f - InventoryPanelTweener.tweenFactor;
			InventoryPanelTweener.to.z -= reduction * 10 * direction;
			InventoryPanelTweener.Duration = Mathf.Clamp(InventoryPanelTweener.Duration + reduction * 0.5f, tweenerDuration, tweenerDuration*3);
			InventoryPanelTweener.PlayForward();
		}
	}

	/// <summary>
	/// Set only while a ForceRotation jump is running, so SetFrustum leaves the movement limits
	/// alone.
	/// </summary>
	public bool disableFrustrum = false;

	/// <summary>
	/// Looks at the cog five slots away in the given direction; if its CheckVisibility reports
	/// true, movement that way is blocked, otherwise it is allowed again.
	/// </summary>
	public void SetFrustum(int cogSegmentIndex, int direction)
	{
		if(!disableFrustrum && FilteredItems.Count > ON_SCREEN_SLOTS)
		{
			// Example: cog 33 with direction +1 gives 38, which wraps to 2.
			int TestIndex = cogSegmentIndex+(ON_SCREEN_SLOTS*direction);
			int segmentIndex = (TestIndex+TOTAL_SLOTS)%TOTAL_SLOTS;
			if(segmentIndex >= 0 && segmentIndex < CogsPool.Count)
			{
				bool checkVis = CogsPool[segmentIndex].CheckVisibility();
				if(isVisible) {
					if(direction < 0 && checkVis) {
						scrollViewRadial.restrictCounterClockwiseMovement = true;
						return;
					}
					// The counter-clockwise block is cleared before the clockwise test, so a call
					// with a positive direction also releases it.
					scrollViewRadial.restrictCounterClockwiseMovement = false;
					if(direction > 0 && checkVis) {
						scrollViewRadial.restrictClockwiseMovement = true;
						return;
					}
					scrollViewRadial.restrictClockwiseMovement = false;
				}
			}
			else
			{
				// An index outside the pool blocks both directions.
				scrollViewRadial.restrictClockwiseMovement = true;
				scrollViewRadial.restrictCounterClockwiseMovement = true;
			}
		}
		// Short lists are always blocked both ways, which matches the locked layout.
		if(FilteredItems.Count <= ON_SCREEN_SLOTS){
			scrollViewRadial.restrictClockwiseMovement = true;
			scrollViewRadial.restrictCounterClockwiseMovement = true;
		}
	}

	/// <summary>
	/// Stores the centred item's key in ItemManager so later rebuilds from Update or SetFilters can
	/// centre on it again.
	/// </summary>
	private void UpdateMiddleIndex(int midIndex){
		currentMiddleCogIndex = midIndex;
		if(CogsPool[midIndex].uiUserItem != null && CogsPool[midIndex].uiUserItem.UserItem != null)
			ItemManager.Instance.middleInventoryItemKey = CogsPool[midIndex].uiUserItem.UserItem.ItemKey;
	}

	/// <summary>
	/// C# remainder keeps the sign, so negative results are moved back into range; for example, 2 -
	/// 5 = -3 becomes 33.
	/// </summary>
	private int getNextCogIndex(int currentIndex, int direction, int amount = 1){
		int nextIndex = (currentIndex + direction * amount) % TOTAL_SLOTS;
		while (nextIndex < 0)
			nextIndex += TOTAL_SLOTS; //so basically, if nextIndex is less than 0, add to bring it into bounds.
		return nextIndex;
	}

	/// <summary>
	/// Does not wrap: indexes past either end of the list stay out of range and show as empty cogs.
	/// </summary>
	private int getNextItemIndex(int currentIndex, int direction, int amount = 1){
		int nextIndex = currentIndex += (direction * amount);
		return nextIndex;
	}

	/// <summary>
	/// Only sets the flag; the rebuild waits for the next Update.
	/// </summary>
	private void OnItemChange(UserItem ui)
    {
        needToRefresh = true;
    }

	#region Coroutines

	/// <summary>
	/// Applies momentum every 0.01 seconds for up to scrollAmount steps, stopping with a bounce as
	/// soon as movement in that direction is blocked.
	/// </summary>
	IEnumerator ScrollInDirection(int direction, int scrollAmount, bool stackBounces = false) 
	{
		scrollViewRadial.mShouldMove = true;
		bool soundPlayed = false;
		while (scrollAmount > 0) {
			// Direction 1 is checked against the clockwise block and bounces left; direction -1 is
			// checked against the counter-clockwise block and bounces right.
			if(scrollViewRadial.restrictClockwiseMovement && direction == 1) {
				BounceLeft(stackBounces);
				// The end sound plays only if the scroll sound has not played yet, so a blocked
				// first step gives just the end sound.
				if(!soundPlayed)
                    AR_AudioManager.Instance.PlayUIAudio("InventoryScrollEnd", string.Empty, false, 0);
				yield break;
			}
			if(scrollViewRadial.restrictCounterClockwiseMovement && direction == -1) {
				BounceRight(stackBounces);
				if(!soundPlayed)
					AR_AudioManager.Instance.PlayUIAudio("InventoryScrollEnd", string.Empty, false, 0);
				yield break;
			}
			scrollViewRadial.mMomentum = new Vector3(moveAmount * (float)direction , 0,0);
			if(!soundPlayed){
				AR_AudioManager.Instance.PlayUIAudio("InventoryScroll", string.Empty, false, 0);
				soundPlayed = true;
			}
			scrollAmount--;
			yield return new WaitForSeconds(0.01f);
		}
	}

	#endregion	

	#region Utility-dependent Functions

	IEnumerator StartSequence() 
	{
		yield return new WaitForSeconds (0.1f);
	}

	#endregion
}
