/*
 * Drives the crafting-tutorial pointer by scheduling, cancelling and clearing targets on the HUD
 * tutorial through named Invoke timers on this component. RecipePageCreated stores the craftable
 * button of the one recipe whose definition key matches RecipeToCraft and centres the recipe
 * carousel on that page. ViewChange receives view names from the crafting UI and uses whether the
 * player holds a positive count of "ITM_Spline" to choose between pointing back at that recipe and
 * pointing at the exit button. Because each delayed hint is a pending Invoke, the CancelInvoke
 * calls in ViewChange are what stop a hint for an earlier view from appearing later.
 */
using UnityEngine;
using Item;

public class IntermediaryCrafting : MonoBehaviour {
    // Page change controller
    public GameObject recipePageTarget;
    public TweenPosition HammerTimeTween;
    public GameObject mCraftableButton;
    public Vector3 hammerTimePosition = new Vector3(100, -135, 0);
    public Vector3 itemRecievePosition = new Vector3(721, -100, 0);
    string RecipeToCraft = "ITM_Spline";

    /// <summary>
    /// Called once per created recipe page; pages whose key does not match leave all state
    /// untouched.
    /// </summary>
    public void RecipePageCreated(RecipePageController r) {
        if (r.recipe.item.defn.key == RecipeToCraft) {
            TutorialLog.UpdateLog("Match");
            mCraftableButton = r.CraftableButton.gameObject;
            // Fires after 5 seconds unless a later ViewChange cancels it, which "hammertime",
            // "itemrecieve" and "recipes" with a target still set all do.
            Invoke("SetToCraftableButton", 5);
            // Set the recipe target, we want to move the recipe page carousel

            recipePageTarget = r.CraftableButton.gameObject;
            // The lookup walks up from the button through its parents. When no carousel is found,
            // it is retried once after 0.3 seconds.
            UICenterOnChild c = recipePageTarget.GetComponentInParent<UICenterOnChild>();
            if (c == null) {
                TutorialLog.UpdateLog("Couldn't find UICenterOnChild, retrying.");
                Invoke("CenterOnSpline", 0.3f);
            }
            else {
                // This branch centres on the page's own transform, while the retry centres on the
                // button's transform.
                c.CenterOn(r.transform);
            }
            
            


        }        
    }

    void SetToCraftableButton() {
        UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(mCraftableButton, true, 0f);
                            
    }

    /// <summary>
    /// Single retry; if the component is still missing, nothing further happens.
    /// </summary>
    void CenterOnSpline() {
        UICenterOnChild c = recipePageTarget.GetComponentInParent<UICenterOnChild>();
        if (c != null) {
            c.CenterOn(recipePageTarget.transform);
        }
    }

    void SetHammerTime() {
        UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(hammerTimePosition, 0f, true);
    }

    void SetPlayersRecipeTarget() {
        UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(recipePageTarget, true, 0f);

    }

    void Exit() {
        TutorialLog.UpdateLog("recipe page target = null. Presumabilby the player has crafted a spline, now pointing at exit");
        GameObject exitButton = GameObject.Find("ExitButton");
        UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(exitButton, true, 0f);
    }

    /// <summary>
    /// Returns at once when teachingCrafting is false, so after "off" turns teaching off, every
    /// later view change is ignored.
    /// </summary>
    public void ViewChange(string s) {
        if (!UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting) {
            return;
        }
        TutorialLog.UpdateLog("View Change -    " + s);
        if (s == "hammertime") {
            CancelInvoke(); // Invoke is cancelled, as we are in the process of closing the panel.
            // Points at hammerTimePosition 5.5 seconds after the hammer view opens.
            Invoke("SetHammerTime", 5.5f);
        }
        else if (s == "itemrecieve") {
            UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);
            CancelInvoke();
            // The "recipes" view cancels this invoke by name if the player leaves before 5.25
            // seconds.
            Invoke("ShowItemRecieveClick", 5.25f);
            UserItem spline = ItemManager.Instance.GetUserItem("ITM_Spline");
            if (spline != null && spline.Count > 0) {
                // Clearing the target makes the next "recipes" view schedule Exit instead of
                // pointing back at the recipe.
                recipePageTarget = null;
            }
        }
        else if (s == "books") {
            
        }

        else if (s == "recipes") {
            UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);  
            // When a recipe target remains, all pending invokes are cancelled and the target is
            // shown after 5 seconds. Otherwise only ShowItemRecieveClick was cancelled, and Exit
            // runs after 2 seconds.
            CancelInvoke("ShowItemRecieveClick");
            if (recipePageTarget != null) {
                CancelInvoke();
                Invoke("SetPlayersRecipeTarget", 5f);
            }
            else {
                // Point to exit button
                Invoke("Exit", 2f);
            }
        
        }
        else if (s == "off") {
            UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.GetComponent<UIPanel>().depth = 9;

            UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);

            UserItem spline = ItemManager.Instance.GetUserItem("ITM_Spline");

            // Teaching ends only when the spline count is above zero; otherwise the flag stays set
            // and the next view keeps giving hints.
            if (spline != null && spline.Count > 0) {
                TutorialLog.UpdateLog("User has crafted a spline - switching off crafting");
                UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = false;
            }
            else {
                TutorialLog.UpdateLog("User has not crafted a spline. Teaching crafting remains");
            }
        } else if (s == "finishedIngredients" ) {
            UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget(false);

        }


    }

    void PointToMQ11() {
        // Does nothing unless the named power prop is in the "Broken" state.
        if (!ConditionManager.Instance.IsPropInState("PRP_LukasOuthousePower", "Broken")) {
            Debug.Log("Returning - prop is not in the broken state");
            return;
        }

        Debug.Log("Pointing to power");
        string propKey = "PRP_LukasOuthousePower";
        string inventoryItemKey = "ITM_Spline";
        float delay = 25f;
        Prop prop = ExplorableRoomLogic.instance.FindProp(propKey);


        if (prop != null && prop.gameObject != null) {
            // With a non-empty key, the player is shown dragging that inventory item onto the prop
            // after a 25-second delay; otherwise a plain tap target is set.
            if (inventoryItemKey.Length > 0) {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetInventoryDragTarget(inventoryItemKey, prop.gameObject, delay);
            }
            else {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(prop.gameObject, false, delay);
            }
        }
        else {
            // Writing the static state directly also clears TapHelper's inventory key and hides
            // its drag particles through the setter.
            TapHelper.state = TapHelper.HelperStates.TapWorldObject;
        }
    }

    void ShowItemRecieveClick() {
        UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(itemRecievePosition, 3, true);
    }

    public void ItemRequired(Item.UserItem item, Vector3 dropzone = new Vector3()) {
        // A null item or key turns off crafting teaching for the rest of the session. Otherwise a
        // drag from the item onto the local player is requested.
        if (item == null || item.ItemKey == null) {
            TutorialLog.UpdateErrorLog("Requested item is possibly a weapon. Bailing out of tutorial process");
            UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = false;
            return;
        }

        
        UIGamePanelManager.Instance.TheHUD.UITutorial.SetInventoryDragTarget(item.ItemKey, ExplorableRoomLogic.instance.localPlayer.gameObject);
        Debug.Log("Current required item = " + item.defn.key);
        
    }
}
