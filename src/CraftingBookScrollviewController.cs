/*
 * Builds crafting book panels inside an NGUI table and keeps them coordinated while a book opens
 * and closes. BuildCraftingBook instantiates the prefab under the table and repositions it. Init
 * must run afterwards to collect the panels into craftingBookPanelControllers, which every other
 * method loops over. JourneyBooks slides the neighbours of a chosen book 400 units outward and
 * stores their tweens, so UnjourneyBooks and ResetAllBooks can play those same tweens back. When
 * exactly one book exists, it is opened automatically after a short delay.
 */
using UnityEngine;

public class CraftingBookScrollviewController : MonoBehaviour
{
    public GameObject CraftingPanel;
    public CraftingBookPanelController CraftingBookPrefab;
    public UITable table;
    public UIScrollView uiScrollView;
    public CraftingBookPanelController[] craftingBookPanelControllers;
    public bool bookHasClickEvent = false;
    public TweenPosition craftingBookTweenLeft;
    public TweenPosition craftingBookTweenRight;
    private string[] books = new string[]{"Dye", "Clothes", "Items", "Weapons"};
    private bool mousedown = true;

    private void Start()
    {
        table = GetComponentInChildren<UITable>();
        uiScrollView = GetComponentInChildren<UIScrollView>();
    }

    private void OnDisable()
    {
        // Hides the anim object of each panel collected by Init whenever this component is
        // disabled.
        for (int i = 0; i < craftingBookPanelControllers.Length; i++)
        {
            craftingBookPanelControllers[i].anim.gameObject.SetActive(false);
        }
    }

    public void Init()
    {
        //  Grab all the book panels that have been added to the scroll view
        craftingBookPanelControllers = GetComponentsInChildren<CraftingBookPanelController>();

        //  With only one book, open it straight away
        if (craftingBookPanelControllers.Length == 1)
        {
            // Invoke finds the method by name, so this string must match ForceOpenBook exactly;
            // the 0.2 second delay runs the open after Init returns.
            Invoke("ForceOpenBook", 0.2f);
        }
    }

    private void ForceOpenBook()
    {
        // Opens the only book as if it had been clicked; this is reached only through Init when
        // exactly one panel was found.
        craftingBookPanelControllers[0].RecipeBookClicked();
    }

    public void BuildCraftingBook(string bookType, bool seenState)
    {
        CraftingBookPanelController panelController = Instantiate(CraftingBookPrefab) as CraftingBookPanelController;
        // The new panel is parented under the table before it is configured, so the Reposition
        // below lays it out with the earlier books.
        ObjectExtensions.AddChild(table.transform, panelController.transform, true);

        panelController.SetCraftingBook(bookType, CraftingPanel, this, seenState);

        // Repositions after each build, so books added one at a time stay laid out.
        table.Reposition();
    }

    /// <summary>
    /// Variant that always builds a "Recipes" book; its flag goes into the same argument slot as
    /// seenState in the other overload.
    /// </summary>
    public void BuildCraftingBook(bool noNewRecipes)
    {
        CraftingBookPanelController panelController = Instantiate(CraftingBookPrefab) as CraftingBookPanelController;
        ObjectExtensions.AddChild(table.transform, panelController.transform, true);
        panelController.SetCraftingBook("Recipes", CraftingPanel, this, noNewRecipes);
        table.Reposition();
    }

    public void ResetAllBooks()
    {
        for (int i = 0; i < craftingBookPanelControllers.Length; i++)
        {
            // Returns each book to its closed state: the book is reset, its click collider is
            // re-enabled, and centering, bring-forward and scale-up are turned off.
            craftingBookPanelControllers[i].ResetBook();
            craftingBookPanelControllers[i].EnableBoxCollider(true);
            craftingBookPanelControllers[i].EnableCenteringAndBringForward(false);
            craftingBookPanelControllers[i].EnableScaleUp(false);
        }


        // Slides the neighbours that JourneyBooks moved back to where they started.
        UnjourneyBooks();
    }

    public void UnjourneyBooks()
    {

        // These fields are only set once JourneyBooks has run; the Unity object check skips the
        // reverse when no tween was stored.
        if (craftingBookTweenLeft)
        {
            craftingBookTweenLeft.PlayReverse();
        }

        if (craftingBookTweenRight)
        {
            craftingBookTweenRight.PlayReverse();
        }
    }

    /// <summary>
    /// Matches c by reference. The left neighbour (i-1) moves to x-400 and the right neighbour
    /// (i+1) to x+400; for example, opening index 0 of three books moves only index 1 to the right.
    /// If the left tween is still enabled, the method returns before the right side is touched.
    /// </summary>
    public void JourneyBooks(CraftingBookPanelController c)
    {
        for (int i = 0; i < craftingBookPanelControllers.Length; i++)
        {
            if (c == craftingBookPanelControllers[i])
            {
                if (i >= 1)
                {
                    CraftingBookPanelController bookControllerActual = craftingBookPanelControllers[(i - 1)];
                    craftingBookTweenLeft = bookControllerActual.gameObject.GetComponent<TweenPosition>();
                    if (!craftingBookTweenLeft.enabled)
                    {
                        // Capturing the current position as from lets PlayReverse bring the book
                        // back to exactly this spot.
                        craftingBookTweenLeft.from = bookControllerActual.transform.localPosition;
                        Vector3 toPose = bookControllerActual.transform.localPosition;
                        toPose.x = (toPose.x - 400);
                        craftingBookTweenLeft.to = toPose;
                        craftingBookTweenLeft.PlayForward();
                    }
                    else
                    {
                        return;
                    }
                }

                if ((i + 1) < craftingBookPanelControllers.Length)
                {
                    CraftingBookPanelController bookControllerActual2 = craftingBookPanelControllers[(i + 1)];
                    craftingBookTweenRight = bookControllerActual2.gameObject.GetComponent<TweenPosition>();
                    if (!craftingBookTweenRight.enabled)
                    {
                        craftingBookTweenRight.from = bookControllerActual2.transform.localPosition;
                        Vector3 toPose = bookControllerActual2.transform.localPosition;
                        toPose.x = (toPose.x + 400);
                        craftingBookTweenRight.to = toPose;
                        craftingBookTweenRight.PlayForward();
                    }
                    else
                    {
                        return;
                    }

                }

                // Stops after the first match, so only one book's neighbours are moved.
                break;
            }
        }
    }

    /// <summary>
    /// Turns off clicking on every book; ResetAllBooks turns it back on.
    /// </summary>
    public void DisableBoxCollidersOnBooks()
    {
        for (int i = 0; i < craftingBookPanelControllers.Length; i++)
        {
            craftingBookPanelControllers[i].EnableBoxCollider(false);
        }
    }
}
