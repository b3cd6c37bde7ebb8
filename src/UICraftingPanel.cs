/*
 * Drives the crafting screen. On Show it groups the player's recipe items into books, then moves
 * between three views (books, recipe pages, crafting area) through SetView, which resets shared
 * HUD and crafting state and raises onCraftingChange with a state string. When the recipe total is
 * within bookLimit, one combined book is built and the books view is skipped. SelectRecipe stores
 * the chosen card and starts the crafting area. Craft applies a package that removes the
 * ingredients and adds the product, then after craftingTime shows the item-get panel, whose hide
 * returns to recipes. Hide restores explorable HUD mode and unlocks the player.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Item;

public class UICraftingPanel : UIGamePanel
{
    public delegate void ViewUpdateHandler(string state);
    /// <summary>
    /// Starts with an empty delegate so raising the event never needs a null check.
    /// </summary>
    public event ViewUpdateHandler onCraftingChange = delegate { };

    public GameObject ThoughtBubble;
    public GameObject ScrollViewRecipes;
    public GameObject ScrollViewCraftingBooks;
    public GameObject CraftingCamera;
    public GameObject CraftingScene;
    public GameObject Overlay;
    public GameObject RHS;
    public UIUserItem RecipeItem;
    public CraftingArea CraftingArea;
    public AvatarConfig config;
    public UISprite RecipeBookIcon;

    public UIUserItemListRenderer recipes;
    /// <summary>
    /// Maps a book name to its recipe count. Keys are major category names or, for a large
    /// category, its subcategory names.
    /// </summary>
    private Dictionary<string, int> Recipes = new Dictionary<string, int>();
    /// <summary>
    /// Used twice: a total recipe count at or below it gives one book, and a single category with
    /// at least this many recipes is split by subcategory.
    /// </summary>
    private int bookLimit = 12;
   
    public CraftButton CraftButton;
    public TweenPosition craftingBookTween;
   
    public CraftingBookScrollviewController craftingBookScrollViewController;
    public CraftingBookPanelController craftingBookPanelController;

    public UIScrollView CraftingBooksScrollView, CraftingParypusPagesScrollView;
    public RecipePageMasterController recipePageMasterController;

    public CraftingIngredentController SelectedItemTitle;
	public UIItemGetPanel ItemGetCraftingPanel;
    public GameObject leftArrow, rightArrow;
    public GameObject RenderTextureBlocker;

    public HighlightableObject craftingTableHighlight;

    public VisualAvatar craftingVisualAvatar;
    public JournalMoveScroll scrollLeftButton, scrollRightButton;
    private List<UICenterOnChild> focuspoints;

    /// <summary>
    /// Seconds between Craft and the item-get panel appearing.
    /// </summary>
    public float craftingTime = 1.65f;
    private CraftingCard Selected;
    /// <summary>
    /// Set when all recipes fit in one book; ShowCraftingBooks then opens recipe pages directly and
    /// BooksView skips resetting books.
    /// </summary>
    private bool OneBook;
    public enum CraftingView { Books, Recipe, Crafting }

    public enum CraftingMode { Full, RecipesOnly }

    public enum CraftingPageType { Standard, GreatEngineer, Weapons, Clothes, SpecialClothes }

    /// <summary>
    /// Read in Show; RecipesOnly hides the 3D crafting scene.
    /// </summary>
    public CraftingMode CurrentMode { get; set; }

   
    private GameObject aethermeter
    {
        get
        {
          
            return UIGamePanelManager.Instance.TheHUD.UIAetherMeter.gameObject;
        }
    }
    public bool isReady
    {
        get
        {
            return CraftingArea.isReady;
        }
    }
    
    /// <summary>
    /// Picks a page style, checking specific keys before categories, so "BODY_Psalm23" gives
    /// SpecialClothes even if its category is clothes. A null item, definition or key gives
    /// Standard.
    /// </summary>
    public static CraftingPageType TestForType(UserItem i)
    {
        if (i == null || i.defn == null || i.defn.key == null)
        { return CraftingPageType.Standard; }

        if (i.defn.key == "BODY_Psalm23")
        {
            return CraftingPageType.SpecialClothes;
        }
        if (i.defn.key == "ITM_Map" || i.defn.key == "ITM_AetherMeter")
        {
            return CraftingPageType.GreatEngineer;
        }
        if (i.defn.category == ItemCategory.Clothes)
        {
            return CraftingPageType.Clothes;
        }
        if (i.defn.category == ItemCategory.Weapon)
        {
            return CraftingPageType.Weapons;
        }
       
        return CraftingPageType.Standard;
    }

    public Animator CraftingAnim;
    public UITable CraftingBooksUITable;
    public CraftingView craftingView;

   
 

  
    public TweenAlpha BGFillTweenAlpha;
    public TweenAlpha BGFillTweenAlphaBooks;

    /// <summary>
    /// Orders items by the rank of their subcategory: functional items first, then weapons,
    /// clothing, and dye packs last.
    /// </summary>
    private class SortMethod : IComparer<UserItem>
    {
        private enum typeValues
        {
            Functional = 1,
            Useable = 2,
            MeleeSmall = 10,
            Dueling = 11, 
            Hammer = 12, 
            MeleeLarge = 13, 
            Rifle = 14,
            RangedLarge = 15,
            RangedSmall = 16,
            Pistol = 17,
            Gauntlet = 18,
            Body = 21, 
            Hat = 22, 
            Head = 23, 
            Mask = 24,
            DyePack = 30, 
        }

        public SortMethod() { }

        public int Compare(UserItem a, UserItem b)
        {
            // Parsing ignores case; a subcategory not named in typeValues makes Enum.Parse throw
            // an ArgumentException.
            typeValues aValue = (typeValues)System.Enum.Parse(typeof(typeValues), a.defn.subCategory, true);
            typeValues bValue = (typeValues)System.Enum.Parse(typeof(typeValues), b.defn.subCategory, true);
            
            if (aValue == bValue)
                return 0;
            else if (aValue < bValue)
                return -1;
            else
                return 1;
        }
    }
    public UICenterOnChild centerOnChildBooks, centerOnChildRecipes;
    public int previousFocusPoint;

    private CraftingCard itemCraftCard;
    
    /// <summary>
    /// Switches the HUD to crafting mode and locks player movement; Hide reverses both.
    /// </summary>
    private void Start()
    {
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Crafting;
        ExplorableRoomLogic.instance.SetPlayerLock(true);
    }

    /// <summary>
    /// The member names double as subcategory strings, because AddRecipesToDictionary passes
    /// type.ToString() to the subcategory filter, so renaming a member changes which recipes match.
    /// </summary>
    private enum MajorTypes
    {
        Clothes, Weapons, DyePack, Functionals
    }
    private enum WeaponMinorTypes
    {
        Dueling, Hammer, Rifle, Pistol, Gauntlet
    }
    private enum ItemMinorTypes
    {
        Functional, Useable
    }
    private enum ClothingMinorTypes
    {
        Body, Mask, Hat
    }
    private enum DyePackMinorTypes
    {
        DyePack
    }

    /// <summary>
    /// Fills Recipes, then builds either one book whose seen flag covers every entry, or one book
    /// per entry with a nonzero count, and finally initialises the scroll view. For example, 5 item
    /// recipes and 4 weapon recipes total 9, which is at most 12, so one book is built.
    /// </summary>
    private void AssessPlayerRecipes()
    {
        craftingBookScrollViewController.table.Reposition();
        int booksCount = BuildOutRecipes();
        if (booksCount <= bookLimit)
        {
            craftingBookScrollViewController.BuildCraftingBook(ReturnSeenState(Recipes));
            OneBook = true;
            RecipeBookIcon.spriteName = "UI_CRF_IconRecipePages";
        }
        else
        {
            foreach (KeyValuePair<string, int> kvp in Recipes)
            {
                // Entries with a count of zero get no book.
                if (kvp.Value > 0)
                {
                    craftingBookScrollViewController.BuildCraftingBook(kvp.Key, ReturnSeenState(kvp.Key));
                }
            }
        }
       
        craftingBookScrollViewController.Init();
        
    }
    /// <summary>
    /// Returns the recipe total across the four categories; each RecipeBuilder call also writes its
    /// Recipes entries as a side effect.
    /// </summary>
    private int BuildOutRecipes()
    {
        int Functionals = RecipeBuilder(MajorTypes.Functionals);
        int Weapons = RecipeBuilder(MajorTypes.Weapons);
        int Clothes = RecipeBuilder(MajorTypes.Clothes);
        int DyePack = RecipeBuilder(MajorTypes.DyePack);
        return Clothes + DyePack + Functionals + Weapons;
    }
    /// <summary>
    /// Fetches all recipe items, narrows them to one major type's subcategories, records them under
    /// that type's book name and returns how many matched.
    /// </summary>
    private int RecipeBuilder(MajorTypes recipeType)
    {       
        List<UserItem> recipes = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.Recipe);
        List<UserItem> filteredRecipes = new List<UserItem>();
        switch (recipeType)
        {
            case MajorTypes.Functionals:

                // Functional recipes are stored under the book name "Items", the same name
                // ReturnSeenState(string) switches on.
                filteredRecipes = ItemManager.FilterUserItemsBySubcategory(recipes, new List<string> { "Functional", "Useable" });
                AddRecipesToDictionary(filteredRecipes, "Items");
                return filteredRecipes.Count;
            case MajorTypes.Weapons:

                filteredRecipes = ItemManager.FilterUserItemsBySubcategory(recipes, new List<string> { "Dueling", "Hammer", "Rifle", "Pistol", "Gauntlet" });
                AddRecipesToDictionary(filteredRecipes, "Weapons");
                return filteredRecipes.Count;
            case MajorTypes.Clothes:

                filteredRecipes = ItemManager.FilterUserItemsBySubcategory(recipes, new List<string> { "Mask", "Body", "Hat" });
                AddRecipesToDictionary(filteredRecipes, "Clothes");
                return filteredRecipes.Count;
            case MajorTypes.DyePack:
                filteredRecipes = ItemManager.FilterUserItemsBySubcategory(recipes, "DyePack");
                AddRecipesToDictionary(filteredRecipes, "DyePack");
                return filteredRecipes.Count;
            default:
                Debug.LogError("Fatal; recipe book type has been asked for which is not known: " + recipeType);
                return 0;
        }
    }

    /// <summary>
    /// Stores one entry for the whole category when it has fewer than bookLimit recipes or is
    /// DyePack; otherwise it stores one entry per subcategory that has recipes. For example, 14
    /// clothes recipes made of 8 Body and 6 Mask give entries "Body" 8 and "Mask" 6, with no
    /// "Clothes" entry.
    /// </summary>
    private void AddRecipesToDictionary(List<UserItem> subcategoryOfItems, string key)
    {       
        
        if (subcategoryOfItems.Count < bookLimit || key == "DyePack")
        {
            Recipes.Add(key, subcategoryOfItems.Count);
            return;
        }
        switch (key)
        {
            case "Clothes":
                // Enum.GetValues returns members in value order, which here matches declaration
                // order, so subcategory entries are added Body, Mask, Hat.
                ClothingMinorTypes[] clothingTypes = (ClothingMinorTypes[])(System.Enum.GetValues(typeof(ClothingMinorTypes)));
                foreach (ClothingMinorTypes type in clothingTypes)
                {
                    List<UserItem> InfaMinorRecipes = ItemManager.FilterUserItemsBySubcategory(subcategoryOfItems, type.ToString());
                    if (InfaMinorRecipes.Count > 0)
                        Recipes.Add(type.ToString(), ItemManager.FilterUserItemsBySubcategory(subcategoryOfItems, type.ToString()).Count);
                }
                break;
            case "Weapons":
                WeaponMinorTypes[] weaponTypes = (WeaponMinorTypes[])(System.Enum.GetValues(typeof(WeaponMinorTypes)));
                foreach (WeaponMinorTypes type in weaponTypes)
                {
                    List<UserItem> InfaMinorRecipes = ItemManager.FilterUserItemsBySubcategory(subcategoryOfItems, type.ToString());
                    if (InfaMinorRecipes.Count > 0)
                        Recipes.Add(type.ToString(), ItemManager.FilterUserItemsBySubcategory(subcategoryOfItems, type.ToString()).Count);
                }
                break;
            case "Items":
                ItemMinorTypes[] itemTypes = (ItemMinorTypes[])(System.Enum.GetValues(typeof(ItemMinorTypes)));
                foreach (ItemMinorTypes type in itemTypes)
                {
                    List<UserItem> InfaMinorRecipes = ItemManager.FilterUserItemsBySubcategory(subcategoryOfItems, type.ToString());
                    if (InfaMinorRecipes.Count > 0)
                        Recipes.Add(type.ToString(), InfaMinorRecipes.Count);
                }
                break;
            case "DyePack":
                DyePackMinorTypes[] DyePackTypes = (DyePackMinorTypes[])(System.Enum.GetValues(typeof(DyePackMinorTypes)));
                foreach (DyePackMinorTypes type in DyePackTypes)
                {
                    List<UserItem> InfaMinorRecipes = ItemManager.FilterUserItemsBySubcategory(subcategoryOfItems, type.ToString());
                    if (InfaMinorRecipes.Count > 0)
                        Recipes.Add(type.ToString(), InfaMinorRecipes.Count);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// True only when every recipe in the list is seen; an empty list also counts as seen.
    /// </summary>
    private bool ReturnSeenState(List<UserItem> RecipeList)
    {
        if (RecipeList.Count > 0)
        {
            foreach (UserItem item in RecipeList)
            {
                if (!item.IsSeen)
                    return false;
            } 
            return true;
        }
        return true;//This is just our false positive return
    }

    /// <summary>
    /// Major book names use the matching property; any other name is treated as one subcategory,
    /// and its recipe items are checked directly.
    /// </summary>
    private bool ReturnSeenState(string RecipeCategory)
    {
        switch (RecipeCategory)
        {
            case "Clothes":
                return newClothes;
            case "Dye":
                return newDyes;
            case "Items":
                return newItems;
            case "Weapons":
                return newWeapons;
            default:
                List<UserItem> RecipesList = ItemManager.Instance.UserItemsToList();
                RecipesList = ItemManager.FilterUserItemsByCategory(RecipesList, ItemCategory.Recipe);
                RecipesList = ItemManager.FilterUserItemsBySubcategory(RecipesList, RecipeCategory);
                return ReturnSeenState(RecipesList);
        }     
    }

    /// <summary>
    /// True only when every book's recipes are all seen, stopping at the first book with an unseen
    /// recipe; an empty dictionary gives true.
    /// </summary>
    private bool ReturnSeenState(Dictionary<string, int> Recipes)
    {
        foreach (KeyValuePair<string, int> book in Recipes)
        {
            if (ReturnSeenState(book.Key))
            { 

            }
            else
            {
                return false;
            }
        }
        return true;//This is just our false positive return
    }

    /// <summary>
    /// True means every clothes recipe has been seen, so there is nothing new to flag.
    /// </summary>
    private bool newClothes//Notice how this checks for all potential Clothes SubCategory specifically
    {
        get
        {
            List<UserItem> recipes = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.Recipe);//Grab recipes
            List<UserItem> clothes = ItemManager.FilterUserItemsBySubcategory(recipes, new List<string> { "Mask", "Hat", "Body" });
            return ReturnSeenState(clothes);
        }
    }
    private bool newWeapons
    {
        get
        {
            List<UserItem> recipes = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.Recipe);//Grab recipes
            // Checks nine weapon subcategories, including melee and ranged ones that the book
            // builder does not group.
            List<UserItem> weapons = ItemManager.FilterUserItemsBySubcategory(recipes, new List<string> { "Dueling", "Gauntlet", "Hammer", "MeleeLarge", "MeleeSmall", "Pistol", "RangedLarge", "RangedSmall", "Rifle" });
            return ReturnSeenState(weapons);
        }
    }
    private bool newItems
    {
        get
        {
            List<UserItem> recipes = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.Recipe);//Grab recipes
            List<UserItem> items = ItemManager.FilterUserItemsBySubcategory(recipes, new List<string> { "Functional", "Useable" });
            return ReturnSeenState(items);
        }
    }
    private bool newDyes
    {
        get
        {
            List<UserItem> recipes = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.Recipe);//Grab recipes
            List<UserItem> items = ItemManager.FilterUserItemsBySubcategory(recipes, new List<string> { "DyePack" }); 
            return ReturnSeenState(items);
        }
    }
    public void ShowSelectedRecipes(string type)
    {
        recipePageMasterController.ShowRecipes(type);
    }
    /// <summary>
    /// With one book there is no shelf to choose from, so it goes straight to recipe pages.
    /// </summary>
    public void ShowCraftingBooks()
    {
        if (OneBook)
        {
            SetView(CraftingView.Recipe);
        }
        else
        {
            SetView(CraftingView.Books);
        }
    }
    public void ShowCraftingBooks(bool showBooks)
    {
        if (showBooks)
        {
            SetView(CraftingView.Books);
        }
        else
        {
            SetView(CraftingView.Recipe);
        }
    }

    /// <summary>
    /// Selected is the card whose item ShowItemGetPanel later displays; SetView(Crafting) runs last
    /// and switches the screen to the crafting area.
    /// </summary>
    public void SelectRecipe(CraftingCard recipe, int craftingLevel)
    {        
        ShowSelectedRecipeTitle(recipe.item);
        Selected = recipe;       
        CraftingArea.StartCrafting(recipe, craftingLevel);
        SetView(CraftingView.Crafting);
    }
    public void ShowSelectedRecipeTitle(Item.UserItem item)
    {
        SelectedItemTitle.gameObject.SetActive(true);
        SelectedItemTitle.Item.SetItem(item);
        SelectedItemTitle.SetItemAvailability(true);
        SelectedItemTitle.itemTitle.text = item.defn.name;
    }


    /// <summary>
    /// Schedules the item-get panel before validating. If validation passes, it builds one package
    /// with a negative count for each used ingredient and a positive count for the product. For
    /// example, using 2 wood and 1 nail to make 1 chair gives (wood,-2), (nail,-1), (chair,+1).
    /// </summary>
    public void Craft(CraftingCard card, Dictionary<string, UserItem> itemsUsed)
    {
        itemCraftCard = card;
        // Invoke works by method name, so renaming ShowItemGetPanel stops the panel from appearing
        // without a compile error.
        Invoke("ShowItemGetPanel", craftingTime);
        if (card.Validate(itemsUsed))
        {
            // remove items
            List<PackageItem> items = new List<PackageItem>();
            foreach (var item in itemsUsed)
            {
                items.Add(new PackageItem(item.Value.ItemKey, -item.Value.Count));
            }
            items.Add(new PackageItem(card.item.ItemKey, card.item.Count));
            ItemManager.Instance.AddPackage(new Package(items));

        }
    }
    public void FadeOutBGFill(bool fade)
    {
        if (fade)
        {
            BGFillTweenAlpha.PlayForward();
        }
        else
        {
            BGFillTweenAlpha.PlayReverse();
        }
    }
    public void FadeOutBGFillForBooks(bool fade)
    {
        if (fade)
        {
            BGFillTweenAlphaBooks.PlayForward();
        }
        else
        {
            BGFillTweenAlphaBooks.PlayReverse();
        }
    }


    /// <summary>
    /// Points both scroll buttons at either the books or the recipe-pages scroll view, with step
    /// sizes of 120 or 320 units and the matching center-on-child helper.
    /// </summary>
    private void SetScrollview(bool books)
    {
        if (books)
        {           
            scrollLeftButton.scrollview = scrollRightButton.scrollview = CraftingBooksScrollView;
            scrollLeftButton.relativeMovement = -120;
            scrollRightButton.relativeMovement = 120;
            scrollLeftButton.centerOnChild = scrollRightButton.centerOnChild = centerOnChildBooks; 
        }
        else
        {
            scrollLeftButton.scrollview = scrollRightButton.scrollview = CraftingParypusPagesScrollView;
            scrollLeftButton.relativeMovement = -320;
            scrollRightButton.relativeMovement = 320;
            craftingBookScrollViewController.gameObject.SetActive(true);
            CraftingParypusPagesScrollView.gameObject.SetActive(true);
            scrollLeftButton.centerOnChild = scrollRightButton.centerOnChild = centerOnChildRecipes;
        }
    }
    public void CraftingStateChange(string state)
    {
        onCraftingChange(state);
    }
    /// <summary>
    /// Runs a common reset first: it flags the scroll buttons, restores the inventory bar, sets the
    /// focus point to 0 and turns off the table highlight. Then the view-specific method runs and
    /// listeners receive "books", "recipes" or "crafting".
    /// </summary>
    public void SetView(CraftingView c)
    {
        craftingView = c;
        scrollLeftButton.craftingBookWorkAround = scrollRightButton.craftingBookWorkAround = true;
        UIHUDPanel hud = UIGamePanelManager.Instance.TheHUD;
        UIInventoryBarController inventory = UIGamePanelManager.Instance.TheHUD.UIInventory;
        inventory.HideInventoryBarOverride(false);
        previousFocusPoint = 0;
        if (craftingTableHighlight != null)
            craftingTableHighlight.enabled = false;

        switch (c)
        {
            case CraftingView.Books:
                BooksView();
                CraftingStateChange("books");
                break;
            case CraftingView.Recipe:
                RecipesView();
                CraftingStateChange("recipes");
                break;
            case CraftingView.Crafting:
                ToCraftingView();
                CraftingStateChange("crafting");
                break;
        }
    }

    /// <summary>
    /// Shows the books shelf; with several books it resets them and clears loaded recipe pages, so
    /// a book must be picked again.
    /// </summary>
    private void BooksView()
    {
        SetScrollview(true);
        SelectedItemTitle.gameObject.SetActive(false);
        FadeOutBGFillForBooks(false);
        craftingBookScrollViewController.gameObject.SetActive(true);
        CraftingParypusPagesScrollView.gameObject.SetActive(true);        
        NGUITools.SetDirty(craftingBookScrollViewController);
        if (!OneBook)
        {
            craftingBookScrollViewController.ResetAllBooks();
            recipePageMasterController.ClearItems();
            scrollRightButton.focusingCraftingBooks = scrollLeftButton.focusingCraftingBooks
           = true;
        }
        ResetCraftingView();
        
    }
    /// <summary>
    /// Refreshes recipe pages, points scrolling at them and fades in the books background fill.
    /// </summary>
    private void RecipesView()
    {
        SetScrollview(false);
        recipePageMasterController.RefreshRecipes();

        scrollRightButton.focusingCraftingBooks = scrollLeftButton.focusingCraftingBooks
            = false;
        FadeOutBGFillForBooks(true);
        ResetCraftingView();
    }
    /// <summary>
    /// Hides books and pages, shows the aether meter, enables the crafting area's collider and
    /// closes any open item-get panel.
    /// </summary>
    private void ToCraftingView()
    {
        UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.Aether);
        craftingBookScrollViewController.gameObject.SetActive(false);
        CraftingParypusPagesScrollView.gameObject.SetActive(false);

        CraftingArea.EnableCollider(true);

        CraftingArea.PlayCraftingAnimation("Reset");
        if (ItemGetCraftingPanel)
        {
            // Cleared first so that hiding the panel here does not run OnItemGetHide and switch
            // back to the recipe view.
            ItemGetCraftingPanel.OnHide = null;
            UIGamePanelManager.Instance.Hide<UIItemGetPanel>();
        }
        CraftingArea.Reset();
        if (leftArrow)
            leftArrow.SetActive(false);
        if (rightArrow)
            rightArrow.SetActive(false);
        FadeOutBGFillForBooks(false);
        SelectedItemTitle.gameObject.SetActive(true);

        if (craftingTableHighlight != null)
            craftingTableHighlight.enabled = true;
    }
    
    /// <summary>
    /// Cancels any crafting in progress: it stops named coroutines, hides the thought bubble and
    /// hammer panel, lets the area decide on a refund, stops music and disables the collider. It
    /// then re-checks recipe levels and ingredient availability.
    /// </summary>
    private void ResetCraftingView()
    {
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
        CraftingAnim.SetTrigger("Idle");
        UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.Aether);
        if (leftArrow)
            leftArrow.SetActive(true);
        if (rightArrow)
            rightArrow.SetActive(true);
            
        CraftingArea.Reset();
        // Stopping by string only affects coroutines started with the string overload of
        // StartCoroutine, so these names must match how CraftingArea starts them.
        CraftingArea.StopCoroutine("RollMasterCrafting");
        CraftingArea.StopCoroutine("GrowThoughtBubble");
        CraftingArea.StopCoroutine("InitHammerTime");
        CraftingArea.SetThoughtBubble(false);
        CraftingArea.DisappearHammerPanel();
        CraftingArea.AssessIfPlayerShouldBeRefunded();
        CraftingArea.Reset();
        SelectedItemTitle.gameObject.SetActive(false);
        CraftingArea.StopAllCraftingMusic();
        CraftingArea.EnableCollider(false);       
        recipePageMasterController.AssessRecipesForAnyLevelUps();
        recipePageMasterController.AssessIngredentsOfRecipesForAvailability();
    }

    public void FadeBG(bool state)
    {
        FadeOutBGFill(state);
    }

    /// <summary>
    /// Runs craftingTime seconds after Craft, shows the panel for Selected's item and returns to
    /// the recipe view when it hides. Depth 100 draws its panel above the crafting UI.
    /// </summary>
    private void ShowItemGetPanel()
    {
        ItemGetCraftingPanel = UIGamePanelManager.Instance.Show<UIItemGetPanel>();
        ItemGetCraftingPanel.Populate(Selected.item);
        ItemGetCraftingPanel.OnHide = OnItemGetHide;
        ItemGetCraftingPanel.GetComponentInChildren<UIPanel>().depth = 100;
    }

    /// <summary>
    /// Return path after crafting: resets the animation, then goes back to recipe pages.
    /// </summary>
    private void OnItemGetHide()
    {
        CraftingArea.PlayCraftingAnimation("Reset");
        SetView(CraftingView.Recipe);
    }
    private void OnItemGetHideStayCrafting()
    {
        CraftingArea.PlayCraftingAnimation("Reset");
    }

  
    public void MoveScrollHome()
    {

    }

    public void MoveScrollRightmost()
    {

    }


    /// <summary>
    /// Rebuilds the books on every show, hides the 3D scene in RecipesOnly mode, then opens books
    /// or recipes.
    /// </summary>
    public override void Show()
    {
        base.Show();
        FadeBG(true);
        AssessPlayerRecipes();
        SelectedItemTitle.gameObject.SetActive(false);
        
        if (CurrentMode == CraftingMode.RecipesOnly)
        {
            CraftingScene.SetActive(false);
        }
        ShowCraftingBooks();
    }

    /// <summary>
    /// Undoes Start's HUD mode and player lock, lets the crafting area decide on a refund, removes
    /// a spawned hammer, hides any item-get panel and tells listeners "off".
    /// </summary>
    public override void Hide()
    {
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
        ExplorableRoomLogic.instance.SetPlayerLock(false);
        CraftingArea.AssessIfPlayerShouldBeRefunded();
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);

        // GameObject.Find matches the instance name, so only a hammer carrying the default
        // "(Clone)" suffix is found.
        GameObject craftingHammer = GameObject.Find("ITM_CraftingHammer(Clone)");
        if (craftingHammer != null)
            Destroy(craftingHammer);

		if(ItemGetCraftingPanel)
			ItemGetCraftingPanel.Hide();
        CraftingStateChange("off");
        
        CraftingArea.StopAllCraftingMusic();
        base.Hide();

    }
}
