/*
 * Drives one recipe book in the crafting book carousel. SetCraftingBook wires the book to the
 * scroll-view controller and the crafting panel, maps its type to a title and icon, and starts an
 * idle wiggle if the book has not been seen yet. Clicking an unopened book while no carousel tween
 * is running scales it up, disables the books' colliders and plays the open animation. ShowBook
 * then shows that type's recipes in the Recipe view after a delay. ResetBook closes the book by
 * playing the open animation backwards.
 */
using UnityEngine;
using System.Collections;
public class CraftingBookPanelController : MonoBehaviour
{
	public TweenScale tweenScale;
	public UICenterOnChild uiCenterOnChild;
	public TextMesh BookTitle;
	public UISprite BookIcon;
	public string BookType;
	public Animation anim;
	public GameObject UICraftingPanelGameObject;
	public UICraftingPanel uiCraftingPanel;
	
	public bool recipeBookSelected;
	public bool bookOpen;
	
	const string BOOK_OPEN_ANIMATION = "Book_Open_Blast_v02"; 
	public BoxCollider boxCollider;
	private CraftingBookScrollviewController craftingBookScrollviewController;
	private TweenPosition tweenBookPositions;
	private Vector3 lastPosition;
	private bool trackMouse;
	private bool SeenState;
	private float mouseDistance;
	
	public bool labelBooks;
	void Start()
	{
		boxCollider = GetComponent<BoxCollider>();
		tweenBookPositions = GetComponentInParent<TweenPosition>();	
	}
	
	void Update()
	{
	}
	
	public RecipePageMasterController recipePageMasterController;
	
	/// <summary>
	/// Must be called before any click, because RecipeBookClicked and ShowBook use the controller
	/// and panel stored here. The seen state is stored before AssessBookWiggliability reads it.
	/// </summary>
	public void SetCraftingBook(string bookType, GameObject CraftingPanel, CraftingBookScrollviewController _craftingBookScrollviewController, bool seenState)
	{
		craftingBookScrollviewController = _craftingBookScrollviewController;
		UICraftingPanelGameObject = CraftingPanel;
		uiCraftingPanel = UICraftingPanelGameObject.GetComponent<UICraftingPanel>();
		
		BookType = bookType;
		SeenState = seenState;
		AssessBookWiggliability();
		
		// Unrecognised types log and show Unknown with no icon; Recipes also has no icon.
		switch(bookType)
		{
			case "Clothes":
				BookTitle.text = "CLOTHING";
				BookIcon.spriteName = "UI_CRF_Clothing";
				break;
			case "DyePack":
				BookTitle.text = "DYES";
				BookIcon.spriteName = "UI_CRF_Dye";
				break;
			case "Items" :
				BookTitle.text = "GADGETS";
				BookIcon.spriteName = "UI_CRF_Items";
				break;
			case "Weapons":
				BookTitle.text = "WEAPONS";
				BookIcon.spriteName = "UI_CRF_Weapons";
				break;
			case "Recipes" :
				BookTitle.text = "RECIPES";
				BookIcon.spriteName = "";
				break;
			case "Mask":
				BookTitle.text = "MASKS";
				BookIcon.spriteName = "UI_CRF_GogglesMask";
				break;
			case "Hat":
				BookTitle.text = "HATS";
				BookIcon.spriteName = "UI_CRF_Hats";
				break;
			case "Body":
				BookTitle.text = "CLOTHING";
				BookIcon.spriteName = "UI_CRF_Costumes";
				break;
			case "Functional":
				BookTitle.text = "OLD TECH";
				BookIcon.spriteName = "UI_CRF_Items";
				break;
			case "Useable":
				BookTitle.text = "GADGETS";
				BookIcon.spriteName = "UI_CRF_Items";
				break;
			case "Hammer":
				BookTitle.text = "HAMMERS";
				BookIcon.spriteName = "UI_CRF_Hammers";
				break;
			case "Dueling":
				BookTitle.text = "Duelling";
				BookIcon.spriteName = "UI_CRF_Dueling";
				break;
			case "Pistol":
				BookTitle.text = "Pistols";
				BookIcon.spriteName = "UI_CRF_Pistols";
				break;
			case "Rifle":
				BookTitle.text = "Rifles";
				BookIcon.spriteName = "UI_CRF_Rifles";
				break;
			case "Gauntlet":
				BookTitle.text = "GAUNTLETS";
				BookIcon.spriteName = "UI_CRF_Gauntlets";
				break;
			default:
				Debug.Log("Unaccounted for" + bookType);
				BookTitle.text = "Unknown";
				BookIcon.spriteName = "";
				break;
		}
		// With labelBooks off, the title is blanked after the switch, so only the icon identifies
		// the book.
		if(!labelBooks)
			BookTitle.text = "";
	}
	
	
	public void AssessBookWiggliability()
	{
		if(!SeenState)
			WiggleBook();
	}
	
	/// <summary>
	/// Fetches the collider lazily, since this may run before Start has cached it.
	/// </summary>
	public void EnableBoxCollider(bool state)
	{
		if(boxCollider == null)
			boxCollider = GetComponent<BoxCollider>();
		
		boxCollider.enabled = state;
	}
	
	void WiggleBook()
	{	
		anim["Book_Idle0"].speed = 1;
		anim.Play("Book_Idle0");
	}
	
	void OnClick()
	{
		RecipeBookClicked();
	}

	public void RecipeBookClicked()
	{
		Debug.Log("Clickevent on book");
		if(!bookOpen)
		{
			// Ignores the click while either carousel tween component exists and is enabled.
			if( craftingBookScrollviewController.craftingBookTweenLeft && craftingBookScrollviewController.craftingBookTweenLeft.enabled || craftingBookScrollviewController.craftingBookTweenRight && craftingBookScrollviewController.craftingBookTweenRight.enabled)
				return;
				
			tweenScale.PlayForward();
			EnableCenteringAndBringForward();
			bookOpen = true;
			
			// Marks the book as seen, so ResetBook does not restart the wiggle after the book
			// closes.
			SeenState = true;
			
			craftingBookScrollviewController.DisableBoxCollidersOnBooks();
			anim[BOOK_OPEN_ANIMATION].speed = 1;
			anim.Play(BOOK_OPEN_ANIMATION);
			AR_AudioManager.Instance.PlayUIAudio("CraftingBookOpen", string.Empty, false, 0.05f);
			
			craftingBookScrollviewController.DisableBoxCollidersOnBooks();
			craftingBookScrollviewController.JourneyBooks(this);
			
			StartCoroutine(ShowBook());
		}
	}
	
	public void EnableCenteringAndBringForward(bool state = true)
	{
	}
	
	public void EnableScaleUp(bool state = true)
	{
		if(state)
			tweenScale.PlayForward();
		else
			tweenScale.PlayReverse();
	}
	
	/// <summary>
	/// Waits 0.6 s, switches the crafting panel to this book's recipes, then waits the open clip's
	/// length. If the book is still open by then, its animated object is hidden.
	/// </summary>
	private IEnumerator ShowBook()
	{
		craftingBookScrollviewController.DisableBoxCollidersOnBooks();
		yield return new WaitForSeconds(0.6f);
		uiCraftingPanel.ShowSelectedRecipes(BookType);
		uiCraftingPanel.SetView(UICraftingPanel.CraftingView.Recipe);
		yield return new WaitForSeconds(anim[BOOK_OPEN_ANIMATION].length);
		if(bookOpen)
		{
			anim.gameObject.SetActive(false);		
			yield return new WaitForSeconds(0.2f);
		}
	}
	
	/// <summary>
	/// Reactivates the object that ShowBook hid. An open book plays the open clip backwards from
	/// 0.4 s; a closed one wiggles again if it is unseen.
	/// </summary>
	public void ResetBook()
	{
		anim.gameObject.SetActive(true);
		if(bookOpen)
		{
			anim[BOOK_OPEN_ANIMATION].speed = -1;
			anim[BOOK_OPEN_ANIMATION].time = .4f;
			anim.Play(BOOK_OPEN_ANIMATION);
			bookOpen = false;
		}
		else{
			AssessBookWiggliability();
		}
	}
	
	/// <summary>
	/// Tells the scroll-view controller that a book received the press, and marks this book as
	/// selected.
	/// </summary>
	void OnMouseDown()
	{
		craftingBookScrollviewController.bookHasClickEvent = true;
		recipeBookSelected = true;		
		AR_AudioManager.Instance.PlayUIAudio("QuestPanelClick");
	}
}
