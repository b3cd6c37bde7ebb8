/*
 * Runs a wardrobe screen where the player previews, equips, removes and dyes hats, masks and body
 * costumes. Show finds the in-game avatar and the HUD avatar, loads the player's config into the
 * preview avatar, and starts coroutines that wait for the preview's Ready flag before caching its
 * renderers, the equipped items and the dye colors held in its materials. Equipping, unequipping
 * and dye changes edit currentConfig or the cached items, then SaveAvatar pushes the config to all
 * three avatars and the local player and re-runs SetupRenderers. The baseColor fields keep each
 * slot's primary and secondary dye so ResetColor can repaint the preview.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tracking;


public class WardrobeManagerPanel : UIGamePanel {
	
	/// <summary>
	/// Set only in LocateAvatars, so it and AvatarInTopLeftCorner stay null until Show runs; the
	/// dye and save methods use both.
	/// </summary>
	private VisualAvatar InGameAvatar;
	private VisualAvatar AvatarInTopLeftCorner;
	public VisualAvatar WardrobeAvatar;
	private string playersAvatarConfig;
	
	//Colordyeing
	public WardrobeSpraycan SprayCan;
	/// <summary>
	/// The six base colors start as Color.clear and keep that value for a slot until
	/// EstablishBaseColors, SetSlot, SetBaseColor or ApplyColorToAllAvatars assigns one.
	/// </summary>
	public Color baseColorHatPrimary = Color.clear;
	public Color baseColorHatSecondary = Color.clear;
	public Color baseColorCostumePrimary = Color.clear;
	public Color baseColorCostumeSecondary = Color.clear;
	public Color baseColorMaskPrimary = Color.clear;
	public Color baseColorMaskSecondary = Color.clear;
	
	public WardrobeAvatarRotation AvatarRotation;
	public WardrobePointsManager wardrobePointsManager;
	
	
	/// <summary>
	/// Read from currentConfig in SetupRenderers and replaced by SetSlot on equip; null means the
	/// slot is empty, which hides the remove button for hat and mask.
	/// </summary>
	public Item.UserItem currentlyEquippedHat;
	public Item.UserItem currentlyEquippedMask;
	public Item.UserItem currentlyEquippedBody;
	
	public Animator WardrobeLight;
	public Animator WardrobeAvatarAnimator;
	public TweenPosition RemoveHatTween;
	public TweenPosition RemoveMaskTween;
	
	public Renderer HatRenderer;
	public Renderer MaskRenderer;
	public Renderer BodyRenderer;
	
	//Remove Buttons
	public Color colorHat;
	public Color colorCostume;
	public Color colorMask;
	
	/// <summary>
	/// Taken from GameCore in Show; ChangeAvatar and UnequipItem change it in place, and SaveAvatar
	/// sends it to every avatar.
	/// </summary>
	public AvatarConfig currentConfig;
	
	public ParticleSystem LoadingParticles;
	
	/// <summary>
	/// Records the last value sent to the light animator, so SwitchOnLight only calls SetBool when
	/// the state changes.
	/// </summary>
	private bool lightState = false; //false means off, true means on

	/// <summary>
	/// Order matters: LocateAvatars must run before any dye or save call, and currentConfig must be
	/// set before the preview loads it and before SetupRenderers reads its item slots.
	/// </summary>
	public override void Show()
    {
        base.Show();
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Customization;        
		
		LocateAvatars();
			
		currentConfig = Singleton<GameCore>.Instance.PlayerAvatarConfig;
		WardrobeAvatar.ChangePc(currentConfig.ToString());
		playersAvatarConfig = currentConfig.ToString();
		// Both coroutines start in the same frame and each polls WardrobeAvatar.Ready on its own.
		StartCoroutine(SetupRenderers());
		
		StartCoroutine(EstablishBaseColors());
    }
	
	private void LocateAvatars() {
		
		// GameObject.Find returns null when no object has that name, and the chained call then
		// throws a NullReferenceException.
		InGameAvatar = GameObject.Find("LocalPlayer").GetComponentInChildren<VisualAvatar>();
		AvatarInTopLeftCorner = UIGamePanelManager.Instance.TheHUD.Communicator.GetComponent<UICommunicator>().Avatar;
	}
	
	/// <summary>
	/// Waits until the end of each frame until the preview is ready, then reads _Color2 as the
	/// primary and _Color3 as the secondary dye from each slot's material, changing a field only
	/// when the material has that property.
	/// </summary>
	private IEnumerator EstablishBaseColors() {
		while(!WardrobeAvatar.Ready){
				yield return new WaitForEndOfFrame();
		}
		// CheckIfSlotIsEquipped has no Body branch and so always returns true for Body; the
		// costume colors therefore depend only on the material properties. For hat and mask the
		// call also plays the remove-button tweens.
		if (CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Body)) {
			if (WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).material.HasProperty("_Color2")) {
                baseColorCostumePrimary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).material.GetColor("_Color2");
            }
			if (WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).material.HasProperty("_Color3")) {
                baseColorCostumeSecondary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body).material.GetColor("_Color3");
            }
		}
		
		if (CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Mask)) {
			if (WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).material.HasProperty("_Color2")) {
                baseColorMaskPrimary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).material.GetColor("_Color2");
            }
			if (WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).material.HasProperty("_Color3")) {
                baseColorMaskSecondary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask).material.GetColor("_Color3");
            }
		}
		
		if (CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Hat)) {
			if (WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).material.HasProperty("_Color2")) {
                baseColorHatPrimary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).material.GetColor("_Color2");
            }
			if (WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).material.HasProperty("_Color3")) {
                baseColorHatSecondary = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat).material.GetColor("_Color3");
            }
		}
	}
	
	/// <summary>
	/// Clear then Play restarts the loading particles from empty; they run until the preview
	/// reports Ready.
	/// </summary>
	private IEnumerator SetupRenderers() {
		LoadingParticles.Clear();
		LoadingParticles.Play();
		
		while (!WardrobeAvatar.Ready)
			yield return new WaitForEndOfFrame();
		
		LoadingParticles.Stop();
		
		// cache the renderers of the avatar we're going to apply
		HatRenderer = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat);
		MaskRenderer = WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Mask);
		BodyRenderer= WardrobeAvatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Body);
		
		// cache the items that are being worn
		currentlyEquippedHat= ReturnClothing(AvatarConfig.EquipableSlots.Hat, currentConfig);
		currentlyEquippedMask= ReturnClothing(AvatarConfig.EquipableSlots.Mask, currentConfig);
		currentlyEquippedBody= ReturnClothing(AvatarConfig.EquipableSlots.Body, currentConfig);

		// set the PC to layer 10 so the ToolTip allows us to click and drag the avatar
		ForceRefreshOfLayer();

		// find back the animator of the avatar in its current state & check which remove items button we need to show
		WardrobeAvatarAnimator = WardrobeAvatar.GetComponentInChildren<Animator>();
		// Uses the animator just found, so the remove buttons and the ShowOff trigger follow the
		// reloaded avatar.
		CheckIfSlotIsEquipped();
		AnimateWardrobeAvatar();
	}
	
	/// <summary>
	/// Applies layer 10 to the root and to every descendant transform, so the context tooltip can
	/// hit any part of the avatar.
	/// </summary>
	private void ForceRefreshOfLayer() {
		//Set all the layers to 10, 
		//because context based tooltip only works on that layer
		WardrobeAvatar.gameObject.layer = 10;
		Transform[] t = WardrobeAvatar.GetComponentsInChildren<Transform>();
		foreach (Transform cur in t) {
            cur.gameObject.layer = 10;
        }
	}
	
	/// <summary>
	/// For example, a config whose itemSlots holds only Body returns null for Hat and Mask.
	/// </summary>
	private Item.UserItem ReturnClothing(AvatarConfig.EquipableSlots slot, AvatarConfig config) {
		Item.UserItem item = null;
		if (config.itemSlots.TryGetValue(slot, out item)) {
			return item;
		}
		return null;
	}
	
	/// <summary>
	/// Returns early when the slot has no cached item. Otherwise it writes both colors as text into
	/// the clr1 and clr2 attributes, stores the details on the item, sends them to ItemManager with
	/// count 1, and calls SaveAvatar to rebuild the avatars.
	/// </summary>
	public void SetColorInItemDetails(VisualAvatar.AttachmentSlot a, Color colorPrimary, Color colorSecondary) {
		Item.UserItem slot = GetSlot(a);
		
		if (slot == null)
			return;
		
		XMLNode details = slot.Details;
		details.SetAttribute("clr1", colorPrimary.ToString());
		details.SetAttribute("clr2", colorSecondary.ToString());
		
		slot.SetDetails(details);
		Item.ItemManager.Instance.UpdateItem(slot.defn.key, 1, details);
		
		SaveAvatar();
	}
	
	/// <summary>
	/// Repaints only the given avatar; the base colors stay as they were and nothing is saved.
	/// </summary>
	public void ApplyColorToIndividualAvatar(VisualAvatar avatar, VisualAvatar.AttachmentSlot a, Color colorPrimary, Color colorSecondary) {
		avatar.SetColorOfAvatarMaterial(a, colorPrimary, colorSecondary);
	}
	
	/// <summary>
	/// Stores the colors as the slot's base colors, then repaints the preview, HUD and in-game
	/// avatars. GameCore's save runs for every slot value, even one that no case matches; that call
	/// does not reload the avatars the way this class's SaveAvatar does.
	/// </summary>
	public void ApplyColorToAllAvatars(VisualAvatar.AttachmentSlot a, Color colorPrimary, Color colorSecondary) {
		switch (a) {
			case VisualAvatar.AttachmentSlot.Hat:
				baseColorHatPrimary = colorPrimary;
				baseColorHatSecondary = colorSecondary;
				WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, colorPrimary, colorSecondary);
				AvatarInTopLeftCorner.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, colorPrimary, colorSecondary);
				InGameAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, colorPrimary, colorSecondary);
			break;
			case VisualAvatar.AttachmentSlot.Mask:
				baseColorMaskPrimary = colorPrimary;
				baseColorMaskSecondary = colorSecondary;
				WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, colorPrimary, colorSecondary);
				AvatarInTopLeftCorner.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, colorPrimary, colorSecondary);
				InGameAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, colorPrimary, colorSecondary);
			break;
			case VisualAvatar.AttachmentSlot.Body:
				baseColorCostumePrimary = colorPrimary;
				baseColorCostumeSecondary = colorSecondary;
				WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, colorPrimary, colorSecondary);
				AvatarInTopLeftCorner.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, colorPrimary, colorSecondary);
				InGameAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, colorPrimary, colorSecondary);
			break;
		}
		
		Singleton<GameCore>.Instance.SaveAvatar();
	}
	
	/// <summary>
	/// ColorSet needs at least two entries, index 0 being primary and 1 secondary; a shorter list
	/// throws ArgumentOutOfRangeException.
	/// </summary>
	public void ApplyColorToAllAvatars(VisualAvatar.AttachmentSlot a, List<Color> ColorSet) {
		ApplyColorToAllAvatars(a, ColorSet[0], ColorSet[1]);
	}
	
	/// <summary>
	/// Reloads all three avatars from currentConfig, then restarts SetupRenderers so the cached
	/// renderers and items are read again once the preview is Ready.
	/// </summary>
	public void SaveAvatar() {
		AvatarInTopLeftCorner.ChangePc(currentConfig);
		InGameAvatar.ChangePc(currentConfig);
		WardrobeAvatar.ChangePc(currentConfig);
		
		StartCoroutine(SetupRenderers());
		ExplorableRoomLogic.instance.localPlayer.ChangeAvatar(currentConfig.ToString());
		
	}
	/// <summary>
	/// Equipping the item already in that slot, matched by ItemKey, returns with no changes. A
	/// subCategory outside Hat, Mask and Body passes the check but then makes Enum.Parse throw
	/// ArgumentException unless it names an EquipableSlots value.
	/// </summary>
	public void ChangeAvatar(Item.UserItem item) {
		switch (item.defn.subCategory) {
			case "Hat":
			if (currentlyEquippedHat != null) {
				if (currentlyEquippedHat.ItemKey == item.ItemKey) {
					return;
				}
			}
			break;
			case "Mask":
			if (currentlyEquippedMask != null) {
				if (currentlyEquippedMask.ItemKey == item.ItemKey) {
					return;
				}
			}
			break;
			case "Body":
			if (currentlyEquippedBody != null) {
				if (currentlyEquippedBody.ItemKey == item.ItemKey) {
					return;
				}
			}
			break;
		}
		
		// SetSlot runs before EquipItem so the cached item and its dye colors are already set when
		// SaveAvatar rebuilds the avatars.
		SetSlot(item);
		
		AvatarConfig.EquipableSlots slot = (AvatarConfig.EquipableSlots)System.Enum.Parse(typeof(AvatarConfig.EquipableSlots), item.defn.subCategory);
		currentConfig.EquipItem(slot, item);
		
		SaveAvatar();
		
		
		CheckIfSlotIsEquipped();
		AnimateWardrobeAvatar();
		
		// An item with no soundKey of its own uses the audio manager's default sound for its
		// definition.
		string sound = string.IsNullOrEmpty(item.defn.soundKey) ? AR_AudioManager.Instance.GetDefaultItemSound(item.defn) : item.defn.soundKey;
		
		AR_AudioManager.Instance.PlayUIAudio("GiveItem", sound, false, 0f);
		
		StartCoroutine(PlayAvatarChangingCompleteSound());
		
		// Reads the material colors again after the rebuild; where a property exists it overrides
		// the colors SetSlot took from the item.
		StartCoroutine(EstablishBaseColors());
	}
	
	/// <summary>
	/// SaveAvatar already starts a SetupRenderers coroutine, so this makes a second one; each waits
	/// for Ready and caches the same values. The emptied slot's cached item becomes null only when
	/// SetupRenderers reads the config again.
	/// </summary>
	public void UnequipItem(AvatarConfig.EquipableSlots slot) {
		currentConfig.UnequipItem(slot);
		SaveAvatar();
		StartCoroutine(SetupRenderers());
		
	}
	
	/// <summary>
	/// Only hat and mask have remove buttons.
	/// </summary>
	public void CheckIfSlotIsEquipped() {
		CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Hat);
		CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot.Mask);
	}
	
	/// <summary>
	/// Returns false and hides the button only for an empty hat or mask; Body and any other slot
	/// return true, and HideRemoveItemsButton ignores them.
	/// </summary>
	public bool CheckIfSlotIsEquipped(VisualAvatar.AttachmentSlot slot) {
		switch (slot) {
			case VisualAvatar.AttachmentSlot.Hat:
				if (currentlyEquippedHat == null) {
					HideRemoveItemsButton(VisualAvatar.AttachmentSlot.Hat, false);
					return false;
				}
			break;
			case VisualAvatar.AttachmentSlot.Mask:
				if (currentlyEquippedMask == null) {
					HideRemoveItemsButton(VisualAvatar.AttachmentSlot.Mask, false);
					return false;
				}
			break;
		}
		HideRemoveItemsButton(slot, true);
		
		return true;
	}
	
	/// <summary>
	/// b false (slot empty) plays the slot's tween forward and b true plays it in reverse; slots
	/// other than Mask and Hat do nothing.
	/// </summary>
	private void HideRemoveItemsButton(VisualAvatar.AttachmentSlot slot, bool b) {
		if (slot == VisualAvatar.AttachmentSlot.Mask) {
			if (!b) {
				RemoveMaskTween.PlayForward();
			} else {
				RemoveMaskTween.PlayReverse();
			}
		}
		
		if (slot == VisualAvatar.AttachmentSlot.Hat) {
			if (!b) {
				RemoveHatTween.PlayForward();
			} else {
				RemoveHatTween.PlayReverse();
			}
		}
	}

	
	/// <summary>
	/// isItemDifferent becomes true only when a previous item exists and its definition key
	/// differs, so filling an empty slot is not logged. For example, two copies of one definition
	/// with different ItemKeys get past the check in ChangeAvatar but are not tracked here.
	/// </summary>
	private void SetSlot(Item.UserItem item) {
		
		bool isItemDifferent = false;
		// cache the item inside the renderer so that we can access its colors, then log it in the window accordingly
		switch (item.defn.subCategory) {
		case "Hat":
			if (currentlyEquippedHat != null) {
				if (currentlyEquippedHat.defn.key != item.defn.key) {
					isItemDifferent = true;
				}
			}
			currentlyEquippedHat = item;
			// Item colors replace the slot's base colors only when the item carries color data;
			// otherwise the old base colors stay until EstablishBaseColors reads the material.
			if (WardrobeColorHelper.CheckIfItemHasColor(item)) {
				baseColorHatPrimary = WardrobeColorHelper.GetColorOfItem(item)[0];
				baseColorHatSecondary = WardrobeColorHelper.GetColorOfItem(item)[1];
			}
			break;
		case "Mask":
			if (currentlyEquippedMask != null) {
				if (currentlyEquippedMask.defn.key != item.defn.key) {
					isItemDifferent = true;
				}
			}
			
			currentlyEquippedMask = item;
			if (WardrobeColorHelper.CheckIfItemHasColor(item)) {
				baseColorMaskPrimary = WardrobeColorHelper.GetColorOfItem(item)[0];
				baseColorMaskSecondary = WardrobeColorHelper.GetColorOfItem(item)[1];
			}
			break;
		case "Body":
			if (currentlyEquippedBody != null) {
				if (currentlyEquippedBody.defn.key != item.defn.key) {
					isItemDifferent = true;
				}
			}
			
			currentlyEquippedBody= item;
			if (WardrobeColorHelper.CheckIfItemHasColor(item)) {
				baseColorCostumePrimary = WardrobeColorHelper.GetColorOfItem(item)[0];
				baseColorCostumeSecondary = WardrobeColorHelper.GetColorOfItem(item)[1];
			}
			break;
		}
		
		// Sends the event with category and key, then a GA path such as
		// Wardrobe:Equip:<category>:<key>, then an ItemEquip activity for daily quests.
		if (isItemDifferent) {
			// log this event so we know how often items are being equipped
			Item.ItemCategory category = item.defn.category;
			string key = item.defn.key;
			string eventName = "WardrobeEquip";
			Plist parameters = new Plist();
			parameters.Add("category",category.ToString());
			parameters.Add("key",key);
			Log.TrackEvent(eventName,parameters);
	
			// track it in google analytics
			Log.TrackGA("Wardrobe:Equip:"+category+":"+key);


			// for daily quests re-equipping items too!
			Singleton<TrackingManager>.Instance.OnActivity(ActivityType.ItemEquip);
		}
	
	}
	
	/// <summary>
	/// Returns null for an empty slot or for a slot with no case here, which makes
	/// SetColorInItemDetails return early.
	/// </summary>
	private Item.UserItem GetSlot(VisualAvatar.AttachmentSlot a) {
		//context based popups should allow for dying
		switch (a) {
			case VisualAvatar.AttachmentSlot.Hat:
				return currentlyEquippedHat;
			case VisualAvatar.AttachmentSlot.Mask:
                return currentlyEquippedMask;
            case VisualAvatar.AttachmentSlot.Body:
                return currentlyEquippedBody;
		}
		return null;
	}
	
	/// <summary>
	/// Repaints only the preview with the stored base colors, using the renderers cached by
	/// SetupRenderers; the HUD and in-game avatars stay as they are.
	/// </summary>
	public void ResetColor() {
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Hat, HatRenderer, baseColorHatPrimary, baseColorHatSecondary);
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Mask, MaskRenderer, baseColorMaskPrimary, baseColorMaskSecondary);
		WardrobeAvatar.SetColorOfAvatarMaterial(VisualAvatar.AttachmentSlot.Body, BodyRenderer, baseColorCostumePrimary, baseColorCostumeSecondary);
	}
	
	public List<Color32> DyeItemToColor(Item.UserItem i) {
		return WardrobeColorHelper.DyeItemToColor(i);
	}
	
	/// <summary>
	/// A null item gives false; the category checked defaults to DyePack.
	/// </summary>
	public bool CheckIfItemCategoryIsType(Item.UserItem ui, Item.ItemCategory type = Item.ItemCategory.DyePack) {
		if (ui != null) {
			if (ui.defn.category == type) {
				return true;
			}
			
		}
		
		return false;
	}
	
	/// <summary>
	/// Updates the stored fields only, with no repaint or save; Color32 channels convert to Color,
	/// so 255 becomes 1.0. Unknown slots are ignored.
	/// </summary>
	public void SetBaseColor(VisualAvatar.AttachmentSlot a, Color32 color, Color32 colorSecondary) {
		
		switch (a) {
			case VisualAvatar.AttachmentSlot.Hat:
				baseColorHatPrimary = color;
				baseColorHatSecondary = colorSecondary;
			break;
			case VisualAvatar.AttachmentSlot.Mask:
				baseColorMaskPrimary = color;
				baseColorMaskSecondary = colorSecondary;
			break;
			case VisualAvatar.AttachmentSlot.Body:
				baseColorCostumePrimary = color;
				baseColorCostumeSecondary= colorSecondary;
			break;
		}
	}
	
	/// <summary>
	/// Returns the primary color only; a slot with no case here logs an error and returns white.
	/// </summary>
	public Color GetBaseColor(VisualAvatar.AttachmentSlot a) {
		switch (a) {
			case VisualAvatar.AttachmentSlot.Hat:
				return baseColorHatPrimary;
			case VisualAvatar.AttachmentSlot.Mask:
				return baseColorMaskPrimary;
			case VisualAvatar.AttachmentSlot.Body:
				return baseColorCostumePrimary;
		}
		Debug.LogError("Attachment point not recognized.");
		return Color.white;
	}
	
	public Color GetBaseColor(VisualAvatar.AttachmentSlot a, bool primary) {
		switch (a) {
			case VisualAvatar.AttachmentSlot.Hat:
				if (primary) {
					return baseColorHatPrimary;
				} else {
					return baseColorHatSecondary;
				}
			case VisualAvatar.AttachmentSlot.Mask:
				if (primary) {
					return baseColorMaskPrimary;
				} else {
					return baseColorMaskSecondary;
				}
			case VisualAvatar.AttachmentSlot.Body:
				if (primary) {
					return baseColorCostumePrimary;
				} else {
					return baseColorCostumeSecondary;
				}
		}
		Debug.LogError("Attachment point not recognized.");
		return Color.white;
	}
	
	/// <summary>
	/// WardrobeAvatarAnimator is first set in SetupRenderers, so calling this before then throws a
	/// NullReferenceException.
	/// </summary>
	public void AnimateWardrobeAvatar() {
		WardrobeAvatarAnimator.SetTrigger("ShowOff");
	}
	
	/// <summary>
	/// Because lightState starts false, a first call with false sends nothing to the animator.
	/// </summary>
	public void SwitchOnLight(bool on) {
		if (lightState != on) {
			WardrobeLight.SetBool("LightOn", on);
			lightState = on;
		}
	}
	
	/// <summary>
	/// Polls every frame with yield return null, then plays the completion sound at this panel's
	/// transform.
	/// </summary>
	private IEnumerator PlayAvatarChangingCompleteSound() {
		while (!WardrobeAvatar.Ready)
			yield return null;
		
		AR_AudioManager.Instance.PlaySound("SND_Wardrobe_DyingComplete", transform, 1f, 0f);
	}
}
