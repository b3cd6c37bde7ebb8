/*
 * Fills one recipe page of the crafting UI from a recipe UserItem. GenerateCraftCard builds a
 * CraftingCard and shows its item and title. It then updates the level display, marks the recipe
 * as seen, locks members-only recipes for non-members and, on weapon pages, shows the two attack
 * descriptions. Setup puts each item or type ingredient into an ingredient controller, hides the
 * slots left over, shows the aether cost and decides whether the craft button is locked. Levels
 * come from the shownLevel and actualLevel attributes of the recipe item's Details XML.
 * GenerateCraftCard must run first, because the other methods read the recipe field it sets.
 */
using System.Collections.Generic;
using System.Linq;
using Item;
using UnityEngine;

public class RecipePageController : MonoBehaviour {
   public UICenterOnChild centerOnChild;
   public UICraftingPanel uiCraftingPanel;
   public CraftSelectedButton craftSelectedButton;
   public CraftingRegalController RegalController;
   public UISprite CraftableButton;
   public UISprite CraftableButtonOutlay;
   public UILabel CraftableLabel;
   public CraftingCard recipe;
   public GameObject AetherGameObject;
   public UILabel AetherCost;
   public GameObject NewRecipeIcon;
   public GameObject LockedButtonSprite;
   public UIUserItem UIUserItem;
   public BattleUIAttackDescription StandardAttackDescription;
   public BattleUIAttackDescription SpecialAttackDescription;
   public UserItem PageUserItem;
   public string UserItemKey = "GNT_AcidSprayer_Recipe";
   public List<CraftingIngredentController> ItemIngredentSlots = new List<CraftingIngredentController>();
   /// <summary>
   /// Colour applied to the craft label whenever the recipe can't be crafted.
   /// </summary>
   private Color ColorUnavailable = new Color(0.686279f, 0.686279f, 0.686279f);
   public CraftingIngredentMasterController masterIngredentController;
   [SerializeField]
   private UILabel title;
   [SerializeField]
   private UILabel description;

   public void AssessIngredentAvailability() {
      masterIngredentController.AssessAvailabiltyOfIngredents();
    }

   public void GenerateCraftCard (UserItem userItem, UICraftingPanel uiCrafting) {
      uiCraftingPanel = uiCrafting;
      recipe = new CraftingCard(userItem);
      UIUserItem.SetItem (recipe.item, false, false, Requests.RequestType.UITextureBundleCritical);

      // If the definition or its name is missing, the method logs and stops before the level,
      // ingredient and button setup.
      if (recipe.item == null || recipe.item.defn == null || recipe.item.defn.name == null) {
         Debug.LogError (recipe.ToString () + " causing issues");
         return;
      }

      title.text = recipe.item.defn.name;

      CheckCraftingLevel ();

      Setup (recipe);

      // An unseen recipe shows the new-recipe icon, and UpdateItem is sent for its key and count
      // with true as the third argument.
      if(!userItem.IsSeen) {
         NewRecipeIcon.SetActive (true);
         ItemManager.Instance.UpdateItem(userItem.ItemKey, userItem.Count, true);
      } else {
         NewRecipeIcon.SetActive (false);
      }

      // This runs after Setup, so for a non-member the button hiding and the "Get Membership"
      // label override whatever SetCraftableStatus chose.
      if (userItem.MemberOnly && !Singleton<GameCore>.Instance.LocalUser.GetVariable("membership").GetBoolValue()) {
         CraftableButton.gameObject.SetActive(false);
         CraftableLabel.text = "Get Membership";
      }

      // Weapon pages need BattleBehaviour data. Without it the page logs and returns before
      // showing the attack descriptions.
      if (recipe.pageType == UICraftingPanel.CraftingPageType.Weapons) {
         if (recipe.item == null || recipe.item.defn == null || recipe.item.defn.BattleBehaviour == null) {
            Debug.LogError(recipe.item.ItemKey + " does not contain battle behaviour info. ");
            return;
         }

         StandardAttackDescription.Create (recipe.item.defn.BattleBehaviour.NormalAction, "NORMAL", false, 0);
         SpecialAttackDescription.Create (recipe.item.defn.BattleBehaviour.SpecialAction, "SPECIAL", false, 0);
      }
    }

   /// <summary>
   /// Special page types with any earned level show the full regal. Otherwise the stored and actual
   /// levels are compared: for example, shown 1 and actual 3 sets the previous level to 1, animates
   /// a level-up to 3 and stores 3, so the next opening doesn't replay the animation.
   /// </summary>
   public void CheckCraftingLevel() {
      if (showSpecialRegal(recipe.pageType)) {
         RegalController.ShowFullRegal();
      } else {
         int previouslyShownLevel = GetShownCraftingLevel(recipe.recipeItem);
         int actualCurrentLevel = GetActualCraftingLevel(recipe.recipeItem);
         
         RegalController.SetPreviousExperienceLevel(previouslyShownLevel);
         if (previouslyShownLevel < actualCurrentLevel) {
            RegalController.LevelUp(actualCurrentLevel);
            UpdateShownLevel(actualCurrentLevel);
         }
      }
   }

   /// <summary>
   /// Hands the Details node to ItemManager and writes the new level into it as a string attribute.
   /// </summary>
   private void UpdateShownLevel(int level) {
      UserItem userItem = recipe.recipeItem;
      XMLNode xmlNode = userItem.Details;
      ItemManager.Instance.UpdateItem(userItem.ItemKey, userItem.Count, xmlNode);
      xmlNode.SetAttribute("shownLevel", level.ToString());
    }

   private bool showSpecialRegal(UICraftingPanel.CraftingPageType pageType) {
      // True only for clothes, special clothes and great-engineer pages when the actual level is
      // above 0.
      if (recipe.pageType == UICraftingPanel.CraftingPageType.Clothes || recipe.pageType == UICraftingPanel.CraftingPageType.SpecialClothes || recipe.pageType == UICraftingPanel.CraftingPageType.GreatEngineer) {
         if (GetActualCraftingLevel(recipe.recipeItem) > 0) {
            return true;
         }
      }

      return false;
   }

   private void DisableCenterOnChild() {
      // Cancels any pending Invoke of itself and unsubscribes from onFinished, so one scheduling
      // produces one run. It then turns centring off and sends the recipe's Details to
      // ItemManager.
      CancelInvoke("DisableCenterOnChild");
      centerOnChild.enabled = false;
      centerOnChild.onFinished -= DisableCenterOnChild;
      UserItem userItem = recipe.recipeItem;
      XMLNode xmlNode = userItem.Details;
      ItemManager.Instance.UpdateItem(userItem.ItemKey, userItem.Count, xmlNode);
    }

   public int GetShownCraftingLevel(UserItem userItem = null) {
      XMLNode xmlNode = userItem.Details;
      int shownLevel = 0;
      // A missing or non-numeric attribute makes TryParse fail and return 0; for example, "2"
      // gives 2 and an empty value gives 0.
      bool success = int.TryParse(xmlNode.GetAttribute ("shownLevel"), out shownLevel);
      return shownLevel;
   }

   public int GetActualCraftingLevel(UserItem userItem = null) {
      XMLNode xmlNode = userItem.Details;
      int shownLevel = 0;
      // Same parsing as the shown level, applied to the actualLevel attribute.
      bool success = int.TryParse(xmlNode.GetAttribute("actualLevel"), out shownLevel);
      return shownLevel;
   }

   public void Setup(CraftingCard c) {
      title.text = recipe.item.defn.name;
      description.text = recipe.item.defn.description;
      int ingredientIndex = 0;

      // Only item and type ingredients take a slot; aether is shown separately by SetupAether. For
      // example, two items plus aether fill slots 0 and 1.
      foreach (Ingredient ingredient in recipe.ingredients) {
         if (ingredient is IngredientItem || ingredient is IngredientItemType) {
            masterIngredentController.craftingIngredentControllers[ingredientIndex].gameObject.SetActive (true);
            masterIngredentController.craftingIngredentControllers[ingredientIndex].SetIngredient (ingredient, false);
            ingredientIndex++;
         }
      }

      // Hiding walks ItemIngredentSlots, a separate list from the controllers filled above. Slots
      // from the first unused index onward are hidden; with two used and four slots, slots 2 and 3
      // are hidden.
      for (int i = ingredientIndex; i < ItemIngredentSlots.Count; i++) {
         ItemIngredentSlots[i].gameObject.SetActive (false);
      }

      SetupAether ();
      // Positioning receives the full ingredient count, aether included.
      masterIngredentController.PositionAndColorIngredents(recipe.ingredients.Count, recipe.pageType);
      CheckCraftableStatus ();
      craftSelectedButton.Setup (c, uiCraftingPanel, recipe.PlayerHasIngredients);
   }

   void SetupAether () {
      // The aether row is shown only for a positive cost, but the label text is set either way.
      if (recipe.AetherCost > 0) {
         AetherGameObject.SetActive (true);
      }

      if (recipe.AetherCost <= 0) {
         AetherGameObject.SetActive (false);
      }

      AetherCost.text = recipe.AetherCost.ToString ();

      // If the player lacks aether, the aether controller is marked unavailable and the cost text
      // is tinted with a fixed colour; otherwise the text is black.
      if (!recipe.PlayerHasAether) {
         AetherGameObject.GetComponent<CraftingIngredentController> ().SetItemAvailability (false);
         AetherCost.color = new Color32 (146, 22, 22, 255);
      } else {
         AetherCost.color = Color.black;
      }
   }

   public void CheckCraftableStatus () {
      // Refreshes the aether display and the button from the recipe's current
      // PlayerHasIngredients.
      SetupAether ();
      SetCraftableStatus(recipe.PlayerHasIngredients, recipe);
   }

   public void SetCraftableStatus(bool set, CraftingCard c) {
      UserItem userItem = ItemManager.Instance.GetUserItem(c.item.ItemKey);
      // MAX takes priority over ingredient availability: owning the crafted item at or above its
      // definition's maxAmount locks the button. For example, maxAmount 1 with 1 owned shows MAX.
      if (userItem != null && userItem.Count >= userItem.defn.maxAmount) {
         CraftableLabel.text = "MAX";
         CraftableLabel.color = ColorUnavailable;
         LockedButtonSprite.SetActive(true);
         craftSelectedButton.SetCraftable (false);
      } else if (set) {
         LockedButtonSprite.SetActive(false);
         craftSelectedButton.SetCraftable (true);
      } else {
         LockedButtonSprite.SetActive(true);
         craftSelectedButton.SetCraftable (false);
         CraftableLabel.color = ColorUnavailable;
      }

      // In recipes-only mode the outlay is hidden regardless of the state chosen above.
      if (uiCraftingPanel.CurrentMode == UICraftingPanel.CraftingMode.RecipesOnly) {
         CraftableButtonOutlay.gameObject.SetActive(false);
      }
   }

   private bool PlayerHas(UserItem item) {
      // Entries without a definition are skipped, and SingleOrDefault throws if the player has two
      // entries with the same key.
      UserItem playerItem = ItemManager.Instance.UserItemsToList().SingleOrDefault(x => x.defn != null && x.defn.key == item.defn.key);
      if (playerItem != null && playerItem.Count >= item.Count) {
         return true;
      }

      return false;
   }
}
