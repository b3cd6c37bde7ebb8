#region

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Requests;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Tracking;
using Transition;
using UnityEngine;
using Xml;
using QuestEvent = QuestSystem.QuestEvent;
using QuestManager = QuestSystem.QuestManager;

#endregion

namespace Item {
	/// <summary>
	/// Singleton inventory service that loads item definitions and the player's items from the
	/// server. It applies changes locally first and then queues them on the user transaction stack.
	/// </summary>
	public class ItemManager : MonoBehaviour {
		public const string AETHER_KEY = "CUR_Aether";
		public const string RP_KEY = "CUR_RP";
		public const string MAP_KEY = "ITM_Map";
		protected static ItemManager instance;

		private bool isInitialised;

		private Dictionary<string, ItemDefn> itemDefinitions = new Dictionary<string, ItemDefn>();

		private readonly Dictionary<string, UserItem> userItems = new Dictionary<string, UserItem>();
		private readonly GameEvent<UserItem> itemChangedEvent = new GameEvent<UserItem>();

		// The two following events are ONLY called when the rp or aether item changes, these are just convenience events
		// for mechanics to listen into
		private readonly GameEvent<int> aetherChangedEvent = new GameEvent<int>();
		private readonly GameEvent<int> rpChangedEvent = new GameEvent<int>();

		private UserItem aetherUserItem;
		private UserItem rpUserItem;

		public string middleInventoryItemKey;

		private bool itemDefsLoaded;
		private bool userItemsLoaded;

		public static ItemManager Instance {
			get {
				// Unity's bool conversion also treats a destroyed component as missing, so a new
				// host object is created in that case.
				if (!instance) {
					var gameObject = new GameObject("_ItemManager");
					DontDestroyOnLoad(gameObject);
					instance = gameObject.AddComponent<ItemManager>();
				}

				return instance;
			}
		}

		/// <summary>
		/// Set by either the definitions response or the user items response. IsUserItemsReady
		/// additionally requires the user items to have loaded.
		/// </summary>
		public bool IsReady {
			get { return isInitialised; }
		}

		public bool IsUserItemsReady {
			get { return IsReady && userItemsLoaded; }
		}

		/// <summary>
		/// Unlike Instance, this never creates the manager.
		/// </summary>
		public static bool Exists {
			get { return instance; }
		}

		public ISubscribableGameEvent<UserItem> ItemChangedEvent {
			get { return itemChangedEvent; }
		}

		public ISubscribableGameEvent<int> AetherChangedEvent {
			get { return aetherChangedEvent; }
		}

		public ISubscribableGameEvent<int> RPChangedEvent {
			get { return rpChangedEvent; }
		}

		/// <summary>
		/// Gets a copy of the aether user item from the characters user items.
		/// </summary>
		/// <value>The aether user item.</value>
		public UserItem Aether {
			get {
				// Until an aether update is stored, this caches a count-0 item that is not in
				// userItems. UpdateUserItemLocally replaces the cache.
				if (aetherUserItem == null) {
					aetherUserItem = GetUserItemOrNew(AETHER_KEY, true);
				}
				return aetherUserItem;
			}
		}

		/// <summary>
		/// Gets a copy of the RP user item from the characters user items.
		/// </summary>
		/// <value>The RP user item.</value>
		public UserItem RP {
			get {
				// Same caching rule as Aether, for the RP key.
				if (rpUserItem == null) {
					rpUserItem = GetUserItemOrNew(RP_KEY, true);
				}
				return rpUserItem;
			}
		}

		private SmartFox SmartFox {
			get { return Singleton<GameCore>.Instance.SmartFox; }
		}

		/// <summary>
		/// Retreives item definitions remotely, callback when finished.
		/// </summary>
		public void InitializeItemDefinitions() {
			if (itemDefsLoaded) {
				return;
			}
			SendGetItemDefinitionsRequest();
		}

		/// <summary>
		/// Retreives user items remotely, but only loads the item defintions parsed earlier.
		/// </summary>
		public void InitializeUserItems() {
			// Cleared first so IsUserItemsReady reads false during a reload.
			userItemsLoaded = false;
			StartCoroutine(LoadUserItemsCoroutine());
		}

		/// <summary>
		/// Retrieves the item definition for the specified item key if it exists.
		/// </summary>
		/// <returns>The item definition, or null.</returns>
		/// <param name="key">Key.</param>
		public ItemDefn GetItemDefinition(string key) {
			ItemDefn itemDefn;
			itemDefinitions.TryGetValue(key, out itemDefn);
			return itemDefn;
		}

		/// <summary>
		/// Gets a copy of the user item whose item key is the specified key if it exists, otherwise null.
		/// </summary>
		/// <returns>The user item with the specified key, or null if arrtibute/attribute value combo doesn't exist.</returns>
		/// <param name="key">The user attribute key.</param>
		public UserItem GetUserItem(string key) {
			return GetUserItemOrNew(key, false);
		}

		/// <summary>
		/// Gets a copy of the user items in list form.
		/// </summary>
		/// <returns>a copy of the user items in list form.</returns>
		public List<UserItem> UserItemsToList() {
			return userItems.Values.ToList();
		}

		/// <summary>
		/// Gets a copy of the item definitions in list form.
		/// </summary>
		/// <returns>a copy of the item definitions in list form.</returns>
		public List<ItemDefn> ItemDefinitionsToList() {
			return itemDefinitions.Values.ToList();
		}

		public static List<ItemDefn> FilterItemDefinitionsByCategory(List<ItemDefn> itemDefinitions, ItemCategory category) {
			return itemDefinitions.Where(delegate(ItemDefn i) {
				if (i == null) {
					Debug.LogError("Null item found while filtering");
					return false;
				}

				return i.category == category;
			}).ToList();
		}

		public static List<UserItem> FilterUserItemsByCategory(List<UserItem> items, ItemCategory category) {
			return items.Where(delegate(UserItem i) {
				if (i == null) {
					Debug.LogError("Null item found while filtering");
					return false;
				}

				if (i.defn == null) {
					Debug.LogError("Item " + i.ItemKey + " has no definition");
					return false;
				}

				return i.defn.category == category;
			}).ToList();
		}

		public static List<UserItem> FilterUserItemsBySubcategory(List<UserItem> items, string subcat) {
			return items.Where(delegate(UserItem i) {
				if (i == null) {
					Debug.LogError("Null item found while filtering");
					return false;
				}

				if (i.defn == null) {
					Debug.LogError("Item " + i.ItemKey + " has no definition");
					return false;
				}

				return i.defn.subCategory == subcat;
			}).ToList();
		}

		/// <summary>
		/// Results are grouped in the order of subcat. A repeated subcategory adds its items again.
		/// </summary>
		public static List<UserItem> FilterUserItemsBySubcategory(List<UserItem> items, List<string> subcat) {
			List<UserItem> l = new List<UserItem>();
			for (int i = 0; i < subcat.Count; i++) {
				// ToList runs inside each pass, so the lambda reads the current value of i.
				l.AddRange(items.Where(delegate(UserItem ith) { return (ith.defn.subCategory == subcat[i]);}).ToList());
			}
			return l;
		}

		/// <summary>
		/// Adds/removes a user item with the specified item key and delta count to the current reservation.
		/// This amount isn't settled until the sever is instructed to do so, providing the core library a way to initiate
		/// a transaction with the reserved amount.
		/// </summary>
		/// <param name="itemKey">Item key.</param>
		/// <param name="amount">Amount.</param>
		public int AddItem(string itemKey, int amount) {
			// Add delta amount to new total
			if (amount == 0) {
				return 0;
			}

			// Works on an unstored UserItem. userItems only changes when UpdateUserItemLocally
			// accepts it.
			UserItem ui = GetUserItemOrNew(itemKey, true);
			ui.Count += amount;

			UpdateUserItemLocallyThenRemotely(ui);

			// Returns the computed count even if the local update was rejected.
			return ui.Count;
		}

		public void UpdateItem(string itemKey, int count) {
			var ui = GetUserItemOrNew(itemKey, true);
			// An unchanged count queues no transaction.
			if (ui == null || ui.Count == count) {
				return;
			}

			ui.Count = count;
			Debug.Log("Calling to update locally->remotely");
			UpdateUserItemLocallyThenRemotely(ui);
		}

		public void UpdateItem(string itemKey, int count, bool isSeen) {
			var ui = GetUserItemOrNew(itemKey, true);
			if (ui == null || (ui.Count == count && ui.IsSeen == isSeen)) {
				return;
			}

			ui.Count = count;
			ui.IsSeen = isSeen;
			UpdateUserItemLocallyThenRemotely(ui);
		}
		/// <summary>
		/// Unlike the other overloads, this always queues, even when count and details are
		/// unchanged.
		/// </summary>
		public void UpdateItem(string itemKey, int count, XMLNode detailsNode) {
			var ui = GetUserItemOrNew(itemKey, true);
			if (ui == null) {
				return;
			}

			ui.Count = count;
			ui.SetDetails(detailsNode);
			UpdateUserItemLocallyThenRemotely(ui);
		}

		/// <summary>
		/// Adds the package locally, then adds it to the transaction stack that sends it to the server
		/// to fulfil
		/// </summary>
		/// <param name="package"></param>
		public void AddPackage(Package package) {
			AddPackageLocallyThenRemotely(package);
		}

		/// <summary>
		/// Don't use. Deprecated.
		/// </summary>
		/// <param name="itemKeys">Item keys.</param>
		/// <param name="quantities">Quantities.</param>
		public List<string> AddItemsLocallyFromServerUpdate(string[] itemKeys, int[] quantities) {
			List<string> missingUserItems = new List<string>();

			for (int i = 0; i < itemKeys.Length; i++) {
				UserItem userItem = GetUserItemOrNew(itemKeys[i], false);

				if (userItem == null) {
					missingUserItems.Add(itemKeys[i]);
					userItem = GetUserItemOrNew(itemKeys[i], true);
				}

				// With null quantities, each key adds 1. Otherwise quantities must be at least as
				// long as itemKeys.
				userItem.Count += quantities != null ? quantities[i] : 1;
				UpdateUserItemLocally(userItem, true, true);
			}

			return missingUserItems;
		}

		public UpdateUserItemElement CreateUpdateItemTransactionElement() {
			// Local apply for queued item updates: raises events and applies the receive check.
			return new UpdateUserItemElement(delegate(UserItem ui) {
				return UpdateUserItemLocally(ui, true, true);
			});
		}

		public AddUserItemPackageElement CreateAddPackageTransactionElement() {
			return new AddUserItemPackageElement(
				delegate(Package package) { return AddPackageLocally(package); },
				delegate(Package package) {
					//client side package processor, this will remove attempts to receive items that the characters can't receive yet
					List<PackageItem> packageItems = new List<PackageItem>();

					if (package.RP != 0 && CanReceiveItem(RP_KEY)) {
						packageItems.Add(new PackageItem(RP_KEY, package.RP));
					}

					if (package.Aether != 0 && CanReceiveItem(AETHER_KEY)) {
						packageItems.Add(new PackageItem(AETHER_KEY, package.Aether));
					}

					foreach (PackageItem item in package.Items) {
						if (item.Amount != 0 && CanReceiveItem(item.ItemKey)) {
							packageItems.Add(item);
						}
					}

					return new Package(packageItems);
				});
		}

		/// <summary>
		/// Gets the mechanic that the item with the intput key will unlock when acquired.
		/// </summary>
		/// <returns>The key to mechanic.</returns>
		/// <param name="itemKey">Item key.</param>
		private GameMechanic ItemKeyToMechanic(string itemKey) {
			// Keys not listed map to GameMechanic.None.
			switch (itemKey) {
				case "ITM_AetherMeter":
					return GameMechanic.Aether;

				case "ITM_Telegraph":
					return GameMechanic.Telegraph;

				case "ITM_CraftingTable":
					return GameMechanic.Crafting;

                case "ITM_CraftingBook":
                    return GameMechanic.CraftingRecipes;

                case "ITM_ZepplinRadio":
                    return GameMechanic.Academy;

                case "ITM_Wardrobe":
		            return GameMechanic.Wardrobe;

	            case "ITM_RPContainer":
		            return GameMechanic.RP;

	            case "ITM_FogUnlocker":
		            return GameMechanic.GlobalFog;

				case "ITM_PostmansJournal":
				    return GameMechanic.PostmansJournal;

				case "ITM_CodeRedeemer":
					return GameMechanic.CodeRedemption;
                
				case MAP_KEY:
					return GameMechanic.Map;
			}

			return GameMechanic.None;
		}

		public bool HasFunctionalUse(string itemKey) {
			var mechanic = ItemKeyToMechanic(itemKey);
			// Must list the same mechanics that TryUseFunctionalItem acts on, or the item is
			// offered without an action.
			switch (mechanic) {
				case GameMechanic.Map:
				case GameMechanic.Academy:
                case GameMechanic.Crafting:
                case GameMechanic.CraftingRecipes:
                case GameMechanic.Wardrobe:
                case GameMechanic.PostmansJournal:
					return true;
				default:
					break;
			}
			return false;
		}

		/// <summary>
		/// Returns true whenever the item has a use, even when nothing opens because a modal is
		/// showing or a transition is running.
		/// </summary>
		public bool TryUseFunctionalItem(string itemKey) {
			var mechanic = ItemKeyToMechanic(itemKey);
			switch (mechanic) {
                case GameMechanic.Crafting:
                    if (!UIGamePanelManager.Instance.IsModalShowing()) {
                        var panel = UIGamePanelManager.Instance.Show<UICraftingPanel>();
                        panel.CurrentMode = UICraftingPanel.CraftingMode.Full;
                    }
					return true;
                case GameMechanic.CraftingRecipes:
			        if (!UIGamePanelManager.Instance.IsModalShowing()) {
			            var panel = UIGamePanelManager.Instance.Show<UICraftingPanel>();
                        panel.CurrentMode = UICraftingPanel.CraftingMode.RecipesOnly;
                    }
                    return true;
                case GameMechanic.Wardrobe:
					if (!UIGamePanelManager.Instance.IsModalShowing()) {
						UIGamePanelManager.Instance.Show<WardrobeManagerPanel>();
					}
		            return true;
                case GameMechanic.Academy:
		            // Only travels when not already transitioning and not already in the target
		            // room.
		            if (!TransitionManager.IsTransitioning && Singleton<GameCore>.Instance.CurrentRoom != "RA_Bridge") {
		                string targetRoom = "RA_Bridge";
		                var transitionData = Singleton<GameCore>.Instance.GetExplorableRoomTransitionData(targetRoom, "defaultSpawn");
                        TransitionManager.GoToExplorableRoom(transitionData);
		            }
		            return true;
				case GameMechanic.Map:
					if (!UIGamePanelManager.Instance.IsModalShowing()) {
						UIGamePanelManager.Instance.Show<UIMapPanel>();
					}
					return true;
				case GameMechanic.PostmansJournal:
					if (!UIGamePanelManager.Instance.IsModalShowing()) {
						UIGamePanelManager.Instance.Show<UIJournalViewer>();
					}
					return true;
                default:
					break;
			}
			return false;
		}

		/// <summary>
		/// Sends the get user items request.
		/// </summary>
		private void SendGetUserItemsRequest() {
			var sfs = SmartFox;
			var data = new SFSObject();
			data.PutUtfString("USER_NAME", sfs.MySelf.Name);
			// The listener is registered before sending so the reply is handled. It receives every
			// extension response, hence the cmd filter in the handler.
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserItemsExtensionResponse);
			sfs.Send(new ExtensionRequest("GET_USER_ITEMS", data));
			Debug.Log("Sent GET_USER_ITEMS request");
		}

		/// <summary>
		/// Raises the GetUserItems extension response.
		/// </summary>
		/// <param name="evt">Evt.</param>
		private void OnGetUserItemsExtensionResponse(BaseEvent evt) {
			string cmd = (string) evt.Params["cmd"];

			if (cmd != "GET_USER_ITEMS") {
				return;
			}

			// One-shot listener: it is removed even when RESULT_CODE is not OK. In that case the
			// ready flags stay unchanged.
			SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserItemsExtensionResponse);

			var childObj = (ISFSObject) evt.Params["params"];
			string resultCode = childObj.GetUtfString("RESULT_CODE");

			if (resultCode == "OK") {
				XMLNode node = XMLNodeHandler.convert(childObj.GetUtfString("INV"));
				// This is a full replacement from the server. Items are loaded without receive
				// checks and without quest or acquire events.
				if (userItems.Count > 0) {
					userItems.Clear();
				}

				foreach (XMLNode child in node.GetNodesOfType("useritem")) {
					UserItem junk;
					TryLoadUserItemFromXml(child, false, out junk);
				}

				// Runs after the server items are in place, so the starter item is only added when
				// it is truly absent.
				LoadInitialUserItems();
				isInitialised = true;
			    userItemsLoaded = true;
			}
		}

		/// <summary>
		/// Raises the GetUserItems extension response.
		/// </summary>
		/// <param name="evt">Evt.</param>
		private void OnGetUserItemsUpdate(BaseEvent evt) {
			string cmd = (string) evt.Params["cmd"];

			if (cmd != "UPDATE_USER_ITEMS") {
				return;
			}
			Debug.Log("Refreshing user items");
			var childObj = (ISFSObject) evt.Params["params"];
			XMLNode node = XMLNodeHandler.convert(childObj.GetUtfString("INV"));
			if (userItems.Count > 0) {
				userItems.Clear();
			}

			foreach (XMLNode child in node.GetNodesOfType("useritem")) {
				UserItem junk;
				TryLoadUserItemFromXml(child, false, out junk);
			}
			LoadInitialUserItems();
			// Iterates a copied list because UpdateUserItemLocally writes to userItems. Each item
			// is compared with itself, so delta is 0. Only change events and mechanics fire here,
			// never quest or acquire tracking.
			foreach(UserItem ui in UserItemsToList()) {
				UpdateUserItemLocally(ui, true, true, false);
			}
		}
		private IEnumerator LoadUserItemsCoroutine() {
			// Only send the request for item defs if they're not loaded yet
			if (!itemDefsLoaded) {
				SendGetItemDefinitionsRequest();

				while (!itemDefsLoaded) {
					yield return null;
				}
			}

			SendGetUserItemsRequest();
			SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserItemsUpdate);
		}

		private void LoadInitialUserItems() {
			const string starterRagsKey = "BODY_StarterRags";

			// Add starter rags item if user item doesn't already exist
			var starterRagsUserItem = GetUserItem(starterRagsKey);
			// A count of 0 or less also counts as missing. The item is sent through UpdateItem, so
			// it goes to the server as well.
			if (starterRagsUserItem == null || starterRagsUserItem.Count <= 0) {
				Log.TrackInfo("Item", "Adding initial user item \"" + starterRagsKey + "\" to inventory");
				var ui = new UserItem(starterRagsKey, 1);
				XMLNode detailsXML = ui.Details;
				detailsXML.SetAttribute("clr1", AvatarConfig.presetClothes1.ToString());
				detailsXML.SetAttribute("clr2", AvatarConfig.presetClothes2.ToString());
				ui.SetDetails(detailsXML);
				UpdateItem(ui.defn.key, 1, detailsXML);
			}
		}

		private void SendGetItemDefinitionsRequest() {
			ISFSObject data = new SFSObject();

			SmartFox sfs = SmartFox;
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetItemDefinitionsExtensionResponse);
			sfs.Send(new ExtensionRequest("GET_ITEM_DEFINITIONS", data));

			Debug.Log("Sent GET_ITEM_DEFINITIONS request");
		}

		private void OnGetItemDefinitionsExtensionResponse(BaseEvent evt) {
			string cmd = (string) evt.Params["cmd"];
			var childObj = (ISFSObject) evt.Params["params"];

			if (cmd != "GET_ITEM_DEFINITIONS") {
				return;
			}

			// Removed on failure too, so InitializeItemDefinitions can send a fresh request later.
			SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetItemDefinitionsExtensionResponse);

			string resultCode = childObj.GetUtfString("RESULT_CODE");

			if (resultCode == "OK") {
				// Replaces the whole dictionary rather than merging into it.
				itemDefinitions = ParseItemDefinitions(childObj);
				Singleton<DevelopersConsole>.Instance.SetItemDictionary(itemDefinitions);
				isInitialised = true;
			    itemDefsLoaded = true;
			} else {
				Debug.LogError("Items failed to load");
			}
		}

		/*
		 * Static methods below this point.
		 */

		public static Dictionary<string, ItemDefn> ParseItemDefinitions(ISFSObject obj) {

			var itemDefs = new Dictionary<string, ItemDefn>();

			string[] items = obj.GetUtfStringArray("ITEMS");
			for (int i = 0; i < items.Length; i++) {
				XMLNode itemDefinitionNode = XMLNodeHandler.convert(items[i]);
				ItemDefn defn = new ItemDefn();
				defn.FromXML(itemDefinitionNode);
				// With duplicate keys, the last definition wins.
				itemDefs[defn.key] = defn;
			}
			return itemDefs;
		}

		/// <summary>
		/// A stored item is returned as a new UserItem built from it, not the stored instance.
		/// orNew yields count 0 for unknown keys.
		/// </summary>
		private UserItem GetUserItemOrNew(string key, bool orNew) {
			UserItem userItem;
			if (userItems.TryGetValue(key, out userItem)) {
				return new UserItem(userItem);
			}

			if (orNew) {
				// return a new item with said key
				return new UserItem(key, 0);
			}

			// don't create a new one
			return null;
		}

		private void UpdateUserItemLocallyThenRemotely(UserItem ui) {
			UpdateUserItemElement element = CreateUpdateItemTransactionElement();
			// Local apply must succeed before anything is queued. Rejected updates never reach the
			// server.
			if (!element.Apply(ui)) {
				return;
			}

			Requests.UpdateUserTransactionStack stack = Singleton<RequestManager>.Instance.UserTransactionStack;
			stack.Add(SmartFox, element);
		}

		private bool UpdateUserItemLocally(UserItem ui, bool shouldSendEvent, bool checkIfCanReceive, bool fromInitialisation = false) {
			if (ui == null) {
				return false;
			}

			// Items without a definition are rejected before being stored.
			if (ui.defn == null) {
				Debug.LogError("Trying to update a non-existant item [" + ui.ItemKey + "]");
				return false;
			}

			// Server loads pass false so server state is stored unfiltered.
			if (checkIfCanReceive && !CanReceiveItem(ui.ItemKey)) {
				return false;
			}

			// get the old item to work out the change in count
			UserItem oldItem;

			// Computed before overwriting the stored item. For example, stored 5 and new 8 gives
			// delta 3; an unknown key with count 2 gives delta 2.
			int delta = ui.Count;
			if (userItems.TryGetValue(ui.ItemKey, out oldItem)) {
				delta -= oldItem.Count;
			}

			userItems[ui.ItemKey] = ui;

			if (ui.defn != null && ui.defn.category == ItemCategory.Functional) {
				Singleton<GameCore>.Instance.AddMechanic(ItemKeyToMechanic(ui.ItemKey));
			}

			switch (ui.ItemKey) {
				case AETHER_KEY:
					// Must be set before SendItemChangeEvent, which compares the item against the
					// Aether and RP getters.
					aetherUserItem = ui;
					break;
				case RP_KEY:
					rpUserItem = ui;
					break;
			}
			if (shouldSendEvent) {
				SendItemAddedQuestEvent(ui.ItemKey, delta);
			}

			// Log the amount of new items we got if more than 1 +ve new item was added; General item tracking respectively
			string itemKey = ui.ItemKey;
			string category = string.Empty;
			if (ui.defn != null) {
				category = ui.defn.category.ToString();
			}

			// Only gains are tracked, and never during an initial load.
			if ( delta > 0 && !fromInitialisation ) {
				const string eventName = "ItemAcquire";

				Plist parameters = new Plist {
					{"category", category},
					{"key", itemKey},
					{"amount", delta}
				};

				Log.TrackEvent(eventName, parameters);
				Log.TrackGA("Item:Acquire:" + category + ":" + itemKey, delta);
				Singleton<TrackingManager>.Instance.OnActivity(global::Tracking.ActivityType.ItemAcquire);
			}
			SendItemChangeEvent(ui);
			return true;
		}

		/// <summary>
		/// Client-side gate. Only RP and aether can be refused; every other key passes.
		/// </summary>
		private static bool CanReceiveItem(string itemKey) {
			bool hasRequirement = true;

			// These tests override the server canReceive attribute
			if (itemKey == RP_KEY) {
				bool isValidRP = Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.RP);

				var level = StatsManager.Instance.CurrentLevel;
				var levelData = StatsManager.Instance.GetCachedLevelData(level);
				// RP is refused when its mechanic is off, level data is missing, the level needs
				// no RP, or the level cap is reached.
				if (!isValidRP || levelData == null || levelData.RequiredRP <= 0 || levelData.Id == StatsManager.Instance.GetLevelCap()) {
					Debug.Log("Cant receive");
					hasRequirement = false;
				}
			}

			if (itemKey == AETHER_KEY && !Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.Aether)) {
				hasRequirement = false;
			}

			if (!hasRequirement) {
				Debug.LogWarning(string.Format("[ITEM.MANAGER] Received {0} but can't receive it yet, ignoring it",
					itemKey));
			}

			return hasRequirement;
		}

		private void SendItemChangeEvent(UserItem ui) {
			if (ui == null) {
				return;
			}

			if (ui == Aether) {
				aetherChangedEvent.Fire(ui.Count);
			}

			if (ui == RP) {
				StatsManager.Instance.ProcessRpChange();
				rpChangedEvent.Fire(ui.Count);
			}


			itemChangedEvent.Fire(ui);
		}

		/// <summary>
		/// Removals and zero changes never reach quests.
		/// </summary>
		private void SendItemAddedQuestEvent(string itemKey, int amountAdded) {
			if (string.IsNullOrEmpty(itemKey) || amountAdded <= 0) {
				return;
			}

			var questEvent = new QuestEvent("ItemAdded", itemKey);

			questEvent.parameters["amount"] = amountAdded;

			QuestManager.Instance.ProcessEvent(questEvent);
		}

		private void AddPackageLocallyThenRemotely(Package package) {
			AddUserItemPackageElement element = CreateAddPackageTransactionElement();
			if (!element.Apply(package)) {
				return;
			}

			Requests.UpdateUserTransactionStack stack = Singleton<RequestManager>.Instance.UserTransactionStack;
			stack.Add(SmartFox, element);
		}

		private bool AddPackageLocally(Package package) {
			if (package == null || package.IsEmpty()) {
				return false;
			}

			bool isChanged = false;

			// RP and aether are built from the cached counts. For example, cached 40 with package
			// RP 10 stores 50.
			if (package.RP != 0) {
				UserItem rp = new UserItem(RP_KEY, RP.Count);
				rp.Count += package.RP;
				if (UpdateUserItemLocally(rp, true, true)) {
					isChanged = true;
				}
			}

			if (package.Aether != 0) {
				UserItem aether = new UserItem(AETHER_KEY, Aether.Count);
				aether.Count += package.Aether;
				if (UpdateUserItemLocally(aether, true, true)) {
					isChanged = true;
				}
			}

			// Each part is applied independently. The package counts as changed, and is queued, if
			// any single part was accepted.
			foreach (PackageItem packageItem in package.Items) {
				if (packageItem == null || packageItem.Amount == 0) {
					continue;
				}

				UserItem ui = GetUserItemOrNew(packageItem.ItemKey, true);
				ui.Count += packageItem.Amount;

				if (UpdateUserItemLocally(ui, true, true)) {
					isChanged = true;
				}
			}

			return isChanged;
		}

		private bool TryLoadUserItemFromXml(XMLNode node, bool shouldSendEvent, out UserItem ui) {
			ui = null;
			if (node == null) {
				return false;
			}

			// ui is set even when the update is rejected, so the returned flag is the result.
			ui = new UserItem();
			ui.FromXML(node);
			return UpdateUserItemLocally(ui, shouldSendEvent, false, true);
		}
	}
}
