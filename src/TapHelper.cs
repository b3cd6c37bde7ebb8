/*
 * A tutorial pointer whose behaviour is chosen by a static HelperStates value shared by every
 * instance and also written by other classes. The state setter reaches the HUD's tap helper, so it
 * needs UIGamePanelManager to exist, and any state other than Drag clears inventoryItemKey and
 * hides the drag particles. The Set methods store a target and a state. LateUpdate then moves the
 * tween object each frame to match that state, while ShowPointer, often delayed by Invoke, reveals
 * the symbol. In Drag mode, the tween runs from the inventory cog holding the item to the target
 * and restarts repeatDragTime seconds after each finish.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Item;

public class TapHelper : MonoBehaviour {
    public enum HelperStates {
        Off,
        TapWorldObject,
        TapNguiObject,
        TapVector3,
        Drag,
        TapInventoryTarget,
    }

    public TutorialManager tutorialManager;

    public GameObject tapSymbol;
    public GameObject target;

    public TutorialTapIconController tutorialTapIconController;

    static HelperStates _state = HelperStates.Off;

    public Vector3 nguiOffset = Vector3.zero;
    public Vector3 inWorldOffset = Vector3.zero;
    /// <summary>
    /// Seconds between the end of one drag animation and its repeat.
    /// </summary>
    float repeatDragTime = 1f;
    public GameObject itemDragParticleSystem;
    /// <summary>
    /// Filled by GlowProp; PulseProp writes the shader float "pulse" to each of these materials.
    /// </summary>
    List<Material> propMaterials = new List<Material>();

    /// <summary>
    /// Visibility of the symbol at the end of the previous LateUpdate. It is used to detect the
    /// frame on which a drag target comes close.
    /// </summary>
    bool wasShowingTapHelper;

    public int Depth {
        get { return GetComponent<UIPanel>().depth; }
        set { GetComponent<UIPanel>().depth = value; }
    }

    public static HelperStates state {
        get { return _state; }
        set {
            if (value == HelperStates.TapNguiObject) {
                TutorialLog.UpdateLog("Pending   cancekked");
            }
            _state = value;
            TutorialLog.UpdateLog("State : " + value);
            if (value != HelperStates.Drag) {
                // SetTapHelpersInventoryTarget assigns its key after setting the state, so the key
                // survives this clear.
                inventoryItemKey = "";
                UIGamePanelManager.Instance.TheHUD.UITutorial.tapHelper.itemDragParticleSystem.SetActive(false);
            }
        }
    }

    public static string inventoryItemKey = "ITM_Cog";
    public TweenPosition tweenPosition;
    public GameObject firstTranslation;
    public GameObject translation;

    /// <summary>
    /// Reflects only tapSymbol's own active flag, not whether its parents are active.
    /// </summary>
    public bool showingTapHelper {
        get { return tapSymbol.activeSelf; }
    }

    Vector3 velocity = Vector3.zero;
    public float smoothTime = 1f;

    public Vector3 VectorPosition;

    void Start() {
        SetHelperStateOff();
        wasShowingTapHelper = showingTapHelper;
    }

    public void SetTapHelpers2dTarget(GameObject g) {
        // This overload leaves the state unchanged, so LateUpdate keeps positioning for whichever
        // mode was already active.
        EnableLoop();
        target = g;
        tapSymbol.SetActive(true);
    }

    public void SetTapHelpers2dTarget(Vector3 position) {
        EnableLoop();
        // Use this method with Viewport coordinates.
        tapSymbol.SetActive(true);
        // The position is stored as well, so LateUpdate can keep the tween object pinned there in
        // TapVector3 mode.
        tweenPosition.gameObject.transform.localPosition = position;
        VectorPosition = position;
        state = HelperStates.TapVector3;
    }

    public void SetTapHelpersTarget(GameObject g, Vector3 inworldOffset = default(Vector3)) {
        // Use this for setting objects that appear in-world
        EnableLoop();
        target = g;
        this.inWorldOffset = inworldOffset;
        // Only records the target's materials; earlier materials are reset to pulse 0 first.
        GlowProp(g);
        state = HelperStates.TapWorldObject;
    }

    public void SetTapHelpersNguiTarget(GameObject g, float delay, Vector3 offset = default(Vector3)) {
        EnableLoop();
        target = g;
        GlowProp(g);
        nguiOffset = offset;
        state = HelperStates.TapNguiObject;
        // The symbol stays hidden until ShowPointer runs, which happens at once for a delay of
        // zero or less and after the delay otherwise.
        tapSymbol.SetActive(false);
        TutorialLog.UpdateLog("Set NGUI Target. Delay " + delay);
        if (delay <= 0) {
            ShowPointer(true);
        }
        else {
            Invoke("ShowPointer", delay);
        }
    }

    public void SetTapHelpersInventoryTarget(string target, float delay, Vector3 offset = default(Vector3)) {
        tutorialTapIconController.loop = true;
        // The state is set before the key because the setter clears the key for every state except
        // Drag.
        state = HelperStates.TapInventoryTarget;
        inventoryItemKey = target;
        TutorialLog.UpdateLog("Players target has been set as " + target);
        nguiOffset = offset;

    }

    void EnableLoop() {
        tutorialTapIconController.loop = true;
        tweenPosition.enabled = false;
    }

    void GlowProp(GameObject g) {
        // Resets the pulse on the previous prop's materials before the list is replaced.
        PulseProp(false);
        propMaterials.Clear();
        Renderer[] rend = g.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in rend) {
            foreach (Material m in r.materials) {
                propMaterials.Add(m);

            }
        }
    }

    void PulseProp(bool pulse) {
        if (propMaterials != null && propMaterials.Count > 0) {
            float off = 0f;
            if (pulse) {
                off = 1f;
            }
            foreach (Material m in propMaterials) {
                m.SetFloat("pulse", off);
            }
        }
    }

    public void SetDragHelper(string dragKey, GameObject target, float delay = 0f) {
        inventoryItemKey = dragKey;
        this.target = target;
        // The key is set before the state; Drag is the one state whose setter keeps the key.
        state = HelperStates.Drag;
        tapSymbol.SetActive(false);
        if (delay <= 0) {
            ShowPointer();
        }
        else {
            Invoke("ShowPointer", delay);
        }
    }

    public void OnDragFinished() {
        tutorialTapIconController.Release();
        itemDragParticleSystem.SetActive(false);
        // Schedules a repeat only if the helper is still in Drag mode.
        if (state == HelperStates.Drag) {
            TutorialLog.UpdateLog("On drag finished. Calling repeat drag. " + repeatDragTime);
            Invoke("RepeatDrag", repeatDragTime);
        }

    }

    void RepeatDrag() {
        // Drops any other pending repeat, so only one restart is queued.
        CancelInvoke("RepeatDrag");
        TutorialLog.UpdateLog("Repeating drag.");
        ResetAndBeginDrag();
    }

    void ResetAndBeginDrag() {
        // Does nothing while the target is far away; LateUpdate restarts the drag on the frame the
        // target becomes close.
        if (!tutorialManager.arrowHelper.TargetClose) {
            return;
        }
        TutorialLog.UpdateLog("Resetting tween to play from beginning and playing.");
        state = HelperStates.Drag;
        tapSymbol.SetActive(false);
        tutorialTapIconController.Press();
        tweenPosition.ResetToBeginning();
        tweenPosition.PlayForward();
        
        tapSymbol.SetActive(true);
        // Recomputes the from and to points from the current cog and target positions. The object
        // is then snapped to from so the animation starts at the cog.
        UpdateDragPositionTween();
        tweenPosition.gameObject.transform.localPosition = tweenPosition.from;
        itemDragParticleSystem.SetActive(false);
        // The particle system is turned off, rewound to time 0 and turned back on, so its trail
        // restarts with each drag.
        itemDragParticleSystem.particleSystem.time = 0f;
        itemDragParticleSystem.SetActive(true);
    }

    void ShowPointer() {
        TutorialLog.UpdateLog("delay finished  " + state);
        // TapWorldObject and TapInventoryTarget states do nothing in this method.
        if (state == HelperStates.Off) {
            TutorialLog.UpdateLog("Helper state off, returning.");
            return; // Delay was cancelled by exiting this view.
        }
        if (state == HelperStates.Drag) {
            TutorialLog.UpdateLog("of type drag, showing, reseting, playing");
            ResetAndBeginDrag();
        }
        if (state == HelperStates.TapVector3) {
            tapSymbol.SetActive(true);
        }
        if (state == HelperStates.TapNguiObject) {
            tapSymbol.SetActive(true);
        }
    }

    public void ShowPointer(bool show) {
        TutorialLog.UpdateLog("Show pointer " + show + " showing tap helper " + showingTapHelper + "   target close " +
tutorialManager.arrowHelper.TargetClose + "   state " + state);

        // In Drag mode a true value changes nothing; only hiding takes effect here.
        if (state == HelperStates.Drag) {
            if (show) {
            }
            else {
                // We want the ShowPointer called to occur like usual, as we wish it to repeat.
                tapSymbol.SetActive(false);
            }
        }
        else if (state == HelperStates.Off) {

            tapSymbol.SetActive(false);
            CancelInvoke("ShowPointer"); // Shouldnt depend on state.

            TutorialLog.UpdateLog("Cancelling show pointer");
        }
        else if (state == HelperStates.TapVector3) {
            inventoryItemKey = "";
            //need to cancel invoke for any inworld targets
            if (!show) {
                TutorialLog.UpdateLog("Cancelling view of vector 3 target");
                CancelInvoke("ShowPointer");
                tapSymbol.SetActive(false);
            }
        }
        else {
            // The tween is reset and the icon pressed only when the symbol goes from hidden to
            // shown, not on every call.
            if (show != showingTapHelper && show) {
                tweenPosition.ResetToBeginning();
                TutorialLog.UpdateLog("Reset tween.");
                tutorialTapIconController.Press();
                tutorialTapIconController.loop = true;

            }
            if (state == HelperStates.TapWorldObject) {
                PointAtCurrentWorldObjectTarget();
            } else if (state == HelperStates.TapNguiObject) {
                PointAtCurrentNguiTarget();
            }
            tapSymbol.SetActive(show);
        }
    }

    public void SetHelperStateOff() {
        state = HelperStates.Off;
        // Parks the symbol at x = -4000 in world space as well as deactivating it.
        tapSymbol.transform.position = new Vector3(-4000, 0);
        TutorialLog.UpdateLog("Calling cancel invoke");
        CancelInvoke("ShowPointer");
        tapSymbol.SetActive(false);
    }

    public void LateUpdate() {
        bool targetClose = tutorialManager.arrowHelper.TargetClose;
        // While the arrow delay is active, no repositioning happens, but wasShowingTapHelper is
        // still updated at the end.
        if (tutorialManager.arrowHelper.arrowHelperDelay) {// If theres a delay before the pointer, dont update it.
            TutorialLog.UpdateLog("Arrow delay, returning out");
        }
        else if (state == HelperStates.Drag) {
            // Restarts the drag on the frame the target becomes close while the symbol was not
            // showing on the previous frame.
            if (wasShowingTapHelper != targetClose && targetClose) {
                ResetAndBeginDrag();
            }

            UserItem item = ItemManager.Instance.GetUserItem(inventoryItemKey);
            // Hides the pointer when the player has no such item or a count of zero.
            if (item == null || item.Count <= 0 || inventoryItemKey == null) {
               TutorialLog.UpdateLog("Requested item doesn't exist " + inventoryItemKey);
                tapSymbol.SetActive(false);
                ShowPointer(false);
            } else {
                // The distance check applies only in Explorable HUD mode; in other modes the drag
                // keeps updating.
                if (UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Explorable && !tutorialManager.arrowHelper.TargetClose) {
                    TutorialLog.UpdateLog("Target out of range - switching off tap helper.");

                    tapSymbol.SetActive(false);
                    ShowPointer(false);
                }
                else {
                    bool can = UpdateDragPositionTween();
                    // No cog holds the item, so the helper is switched fully off, which also
                    // cancels any pending ShowPointer.
                    if (!can) {
                        TutorialLog.UpdateLog("User does not have item " + inventoryItemKey);
                        SetHelperStateOff();
                    }
                }
                
            }
        }
        else if (state == HelperStates.TapWorldObject) {
            PointAtCurrentWorldObjectTarget();
        } else if (state == HelperStates.TapNguiObject) {
            PointAtCurrentNguiTarget();
        }
        else if (state == HelperStates.TapVector3) {
            tweenPosition.gameObject.transform.localPosition = VectorPosition;
        }
        else if (state == HelperStates.Off) {
        }
        else if (state == HelperStates.TapInventoryTarget) {
            PointAtInventoryItem(inventoryItemKey);
        }

        // Recorded after all state handling, so the next frame compares against this frame's final
        // visibility.
        wasShowingTapHelper = showingTapHelper;
    }

    bool UpdateDragPositionTween() {
        GameObject cog = InventoryPanelTouchManager.Instance.controller.CheckTrustedCogsForItem(inventoryItemKey);

        if (cog != null) {

            firstTranslation.transform.position = cog.transform.position;

            // Converts the cog's world position into firstTranslation's local space and starts 10
            // units lower, for example from local (50, 20, 0) to (50, 10, 0).
            tweenPosition.from = new Vector3(firstTranslation.transform.localPosition.x, firstTranslation.transform.localPosition.y - 10, firstTranslation.transform.localPosition.z);
            GameObjectUtil.SetNGUITransfromFromWorldPoint(translation.transform, target.transform.position);
            // The end point is the target's world position converted to NGUI coordinates through
            // translation.
            tweenPosition.to = GameObjectUtil.NGUIVector3FromWorldPoint(translation.transform, target.transform.position, Vector3.zero, true);


            // A successful update also shows the symbol.
            tapSymbol.SetActive(true);
            return true;
        }
        return false;

    }

    void PointAtCurrentNguiTarget() {
        if (target == null)
            return;
        
        // The offset is added in world space, unlike inWorldOffset, which is added locally.
        tweenPosition.gameObject.transform.position = target.transform.position + nguiOffset;
    }

    void PointAtCurrentWorldObjectTarget() {
        // A destroyed or missing target switches the helper off, and the setter then also clears
        // the inventory key.
        if (target == null) {
            TutorialLog.UpdateLog("Null object - object possible picked up, resetting  " + inventoryItemKey);
            state = HelperStates.Off;
            return;
        }
        // Converts the target's world position to NGUI local coordinates through translation, then
        // adds inWorldOffset in that local space.
        GameObjectUtil.SetNGUITransfromFromWorldPoint(translation.transform, target.transform.position);
        tweenPosition.gameObject.transform.localPosition = GameObjectUtil.NGUIVector3FromWorldPoint(translation.transform, target.transform.position, Vector3.zero, true);
        tweenPosition.transform.localPosition = tweenPosition.transform.localPosition + inWorldOffset;
    }

    void PointAtInventoryItem(string itemKey) {
        GameObject cog = InventoryPanelTouchManager.Instance.controller.CheckTrustedCogsForItem(itemKey);

        // If no cog holds the item, the pointer stays where it was.
        if (cog != null) {
            TutorialLog.UpdateLog("Calling affix for" + itemKey);
            // The cog's world position is copied onto firstTranslation to read it back as a local
            // position for the tween object.
            firstTranslation.transform.position = cog.transform.position;
            tweenPosition.gameObject.transform.localPosition = firstTranslation.transform.localPosition;
        }
    }
}
