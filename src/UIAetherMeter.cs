/*
 * Drives a HUD meter that lets the player draw aether from a vial onto the cursor and release it
 * onto whatever is under the pointer. Start and item-manager change events set totalAetherAmount,
 * clamped to the item's maximum. Each Update splits that total into a cursor share and a vial
 * share, and the vial share drives the ripple shader. A press starts collection, which grows the
 * cursor share at a rising rate and spawns particles. Releasing both mouse buttons offers the
 * cursor share to targets, resets the cursor state and plays audio.
 */
using System;
using System.Collections;
using Item;
using Requests;
using UnityEngine;
using InteractionSystem;
using InteractionSystem.Triggers;

public class UIAetherMeter : UIHUDElement {
    private const string AetherUseSound = "AetherUse";
    private const string AetherCollectSound = "AetherCollectFromMeter";

    [SerializeField]
    private UIWidget background;

    [SerializeField]
    private RippleShader ripple;

    [SerializeField]
    private AethermeterOutParticleController outParticleController;

    public GameObject shield;

    /// <summary>
    /// Eased toward 1 while particles are on the cursor and toward 0 otherwise, and written to the
    /// shield material's _Expand property every frame.
    /// </summary>
    private float ShieldExpansionLevel;
    private float ShieldExpansionRate = 10f;

    /// <summary>
    /// vialAetherAmount is recomputed as this minus cursorAetherAmount at the start of each Update.
    /// </summary>
    public int totalAetherAmount;
    public float cursorAetherAmount;
    public float vialAetherAmount;

    /// <summary>
    /// Starting transfer rate, in aether per second, copied into aetherDepletionSpeedMod on each
    /// press.
    /// </summary>
    public float aetherDepletionSpeed = 5f;
    private bool collectingAether;
    private Vector3 aetherTargetPos;
    private int numParticlesOnCursor;
    /// <summary>
    /// Particles allowed per unit of cursor aether: with the default 2, 3.5 aether on the cursor
    /// allows up to 7 particles.
    /// </summary>
    [SerializeField]
    private float aetherParticleMultiplier = 2f;

    /// <summary>
    /// Rises by 3 per second while collecting; with the default 5 it reaches 8 after one second
    /// held, by which point the cursor has gained about 6.5 aether.
    /// </summary>
    private float aetherDepletionSpeedMod;

    public delegate void OnCollectAetherUpdate(bool collecting);
    public OnCollectAetherUpdate onCollectAetherUpdate;

    public float distance = 0.1f;
    private LayerMask layerMask;

    public Camera gameCamera;

    void Awake() {
        // Subscribing in Awake lets the meter hear changes before Start; OnDestroy removes the
        // handler.
        ItemManager.Instance.AetherChangedEvent.Subscribe(OnAetherChange);    
    }
    void OnDestroy () {
        // Skips the unsubscribe when the item manager no longer exists.
        if (ItemManager.Exists) {
            ItemManager.Instance.AetherChangedEvent.Unsubscribe(OnAetherChange);
        }

        // Passing true stops the collect sound directly instead of through the delayed
        // PlayGiveAetherAudio coroutine.
        StopAllAetherAudio(true);
    }

    protected override void Start()
    {
        // For example, a count of 120 with a maximum of 100 shows 100.
        totalAetherAmount = Mathf.Clamp(ItemManager.Instance.Aether.Count, 0, ItemManager.Instance.Aether.defn.maxAmount);
        gameCamera = UIGamePanelManager.Instance.GetComponentInChildren<Camera>();
        // With no explorable room the mask stays empty, so TryGiveAether's first raycast sees only
        // the Default layer.
        if (ExplorableRoomLogic.instance) {
            layerMask = ExplorableRoomLogic.instance.localPlayer.layerMask;
        }
    }

    /// <summary>
    /// Only starts collection; release is detected in Update by polling the mouse buttons.
    /// </summary>
    void OnPress()
    {
        BeginCollectingAether();
    }

    /// <summary>
    /// Lets OnAetherChange defer the meter update by 0.9 seconds.
    /// </summary>
    private IEnumerator SetAetherCoroutine(int amount, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetAetherImpl(amount);
    }

    /// <summary>
    /// Returns the background's screen position through the camera that renders its layer, or the
    /// origin without a background; FinaliseAetherGiving returns particles there.
    /// </summary>
    public Vector2 CalculateScreenSpaceCoords()
    {
        if (background == null) {
            return Vector2.zero;
        }
        Camera c = NGUITools.FindCameraForLayer(background.gameObject.layer);
        return c.WorldToScreenPoint(background.transform.position);
    }

    public GameObject GetBackground()
    {
        if (background == null) {
            return null;
        }

        return background.gameObject;
    }

    public void DebugSetAether (int amount) {
        totalAetherAmount = amount;
        RefreshAetherShader();
    }

    void OnAetherChange(int newAmount)
    {
        SetAether(newAmount, 0.9f);
    }

    void SetAether(int amount, float delay = 0.0f)
    {
        // A zero delay applies at once; any other delay goes through the coroutine.
        if (Mathf.Abs(delay) < float.Epsilon)
        {
            SetAetherImpl(amount);
        }
        else
        {
            StartCoroutine(SetAetherCoroutine(amount, delay));
        }
    }

    void SetAetherImpl(int amount)
    {
        Debug.Log("[AETHER] set aether to " + amount);
        // The total is re-read from the item manager's count and clamped to 0..maxAmount before
        // the shader refresh.
        totalAetherAmount = Mathf.Clamp(ItemManager.Instance.Aether.Count, 0, ItemManager.Instance.Aether.defn.maxAmount);
        RefreshAetherShader();
    }

    public void BeginCollectingAether()
    {
        collectingAether = true;
        aetherDepletionSpeedMod = aetherDepletionSpeed;
        if (onCollectAetherUpdate != null) {
            onCollectAetherUpdate(true);
        }
        // The collect sound starts only when there is aether to draw.
        if (totalAetherAmount > 0f)
        {
            StartCollectAetherAudio();
        }
    }

    void Update()
    {
        UpdateAetherTarget();
        
        // The vial share is taken before this frame's cursor growth, so the shader trails the
        // cursor by one frame.
        vialAetherAmount = totalAetherAmount - cursorAetherAmount;

        // check if we have just finished releasing aether
        if (collectingAether && !(Input.GetMouseButton(0) || Input.GetMouseButton(1)))
        {
            // StartCoroutine runs the coroutine up to its first yield at once, so collectingAether
            // is normally already false on the next frame.
            StartCoroutine(TryGiveAetherCoroutine());
            return;
        }

        if (collectingAether)
        {
            aetherDepletionSpeedMod += Time.deltaTime * 3;
            cursorAetherAmount += Time.deltaTime * aetherDepletionSpeedMod;
            // The cursor never holds more than the total, and the vial is floored at 0 for the
            // shader.
            if (cursorAetherAmount > totalAetherAmount)
            {
                cursorAetherAmount = totalAetherAmount;
            }
            if (vialAetherAmount < 0f)
            {
                vialAetherAmount = 0f;
            }

            // At most one particle is added per frame; the first one resets the controller.
            if (numParticlesOnCursor < cursorAetherAmount * aetherParticleMultiplier)
            {
                if (outParticleController)
                {
                    if (numParticlesOnCursor == 0)
                    {
                        outParticleController.Reset();
                    }
                    outParticleController.SpawnParticle();
                }
                // Counted even without a controller, because AssessExpandEffect reads this count.
                numParticlesOnCursor++;
            }

            // update hot point
            if (outParticleController)
            {
                outParticleController.UpdateTarget(aetherTargetPos);
            }
        }
        RefreshAetherShader();
        
        AssessExpandEffect();
    }
    private void AssessExpandEffect()
    {
        if (numParticlesOnCursor > 0)
        {
            // The easing depends on frame rate: at 60 fps each frame closes about a sixth of the
            // gap (1/60 × 10).
            ShieldExpansionLevel = Mathf.Lerp(ShieldExpansionLevel, 1f, Time.deltaTime * ShieldExpansionRate);
        }
        else
        {
            ShieldExpansionLevel = Mathf.Lerp(ShieldExpansionLevel, 0f, Time.deltaTime * ShieldExpansionRate);            
        }
        // shield must be assigned, since this runs every Update.
        shield.renderer.material.SetFloat("_Expand", ShieldExpansionLevel);
    }

    private void UpdateAetherTarget() {
        if (gameCamera == null) {
            // Falls back to the UI camera when Start found none among the panel manager's
            // children.
            gameCamera = UIGamePanelManager.Instance.theUICamera.camera;
        }
        aetherTargetPos = gameCamera.ScreenToWorldPoint(Input.mousePosition);
    }

    /// <summary>
    /// Maps the vial fraction to the ripple level: exactly empty stays 0 and exactly full stays 1,
    /// and anything between lands in 0.2..0.9. For example, 50 of 100 gives 0.5, then 0.2 + 0.35 =
    /// 0.55.
    /// </summary>
    private void RefreshAetherShader() {
        float percentFull = vialAetherAmount / ItemManager.Instance.Aether.defn.maxAmount;

        if (Mathf.Approximately(percentFull, 0f))
        {
            percentFull = 0f;
        }
        else if (Mathf.Approximately(percentFull, 1f))
        {
            percentFull = 1f;
        }
        else
        {
            percentFull = 0.2f + (percentFull * 0.7f);
        }

        ripple.level = percentFull;
    }

    /// <summary>
    /// Wraps the give in a user transaction that ends one frame later. The yield sits outside the
    /// try because C# forbids yield return in a try that has a catch. An exception skips the resets
    /// left in the try block.
    /// </summary>
    IEnumerator TryGiveAetherCoroutine() {
        Singleton<RequestManager>.Instance.UserTransactionStack.Start(Singleton<GameCore>.Instance.SmartFox, "TryGiveAether");
        try {
            TryGiveAether();
            cursorAetherAmount = 0f;
            collectingAether = false;
            if (onCollectAetherUpdate != null) {
                onCollectAetherUpdate(false);
            }
            numParticlesOnCursor = 0;
        } catch (Exception ex) {
            Debug.LogException(ex);
        }
        yield return null;
        Singleton<RequestManager>.Instance.UserTransactionStack.End("TryGiveAether");
    }

    /// <summary>
    /// Tries targets in a fixed order until one takes aether. First the hovered UI object's
    /// consumers, then the object a 100-unit main-camera raycast hits. Next a hovered CraftingArea
    /// that is requesting aether, then a second raycast for a GreatEngine or a Prop. The found
    /// object, or null, goes to FinaliseAetherGiving.
    /// </summary>
    void TryGiveAether() {
        // With nothing owned, no target is tried and the particles just return to the meter.
        if (totalAetherAmount <= 0f)
        {
            FinaliseAetherGiving(null);
            return;
        }

        GameObject go = null;

        // try hovered object
        if (TryGiveAetherToGO(UICamera.hoveredObject)) {
            go = UICamera.hoveredObject; 
        }

        // try clicked object
        if (!go && Camera.main != null) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // This local mask adds the Default layer to the player's layers.
            LayerMask layerMask = this.layerMask | (1 << LayerMask.NameToLayer("Default"));
            if (Physics.Raycast(ray, out hit, 100, layerMask)) {
                if (TryGiveAetherToGO(hit.transform.gameObject)) {
                    go = hit.transform.gameObject;
                }
            }
        }

        if (!go) {
            CraftingArea craftArea = UICamera.hoveredObject ? UICamera.hoveredObject.GetComponent<CraftingArea>() : null;
            if (UICamera.hoveredObject && null != craftArea)
            {
                if (craftArea.RequestingAether())
                {
                    int aetherRequired = craftArea.AetherRequirement();
                    // The crafting area gets exactly its requirement when the total covers it, and
                    // 0 otherwise; a requirement of 30 with 25 owned sends 0. Either way it counts
                    // as the target.
                    if (aetherRequired <= totalAetherAmount)
                    {
                        craftArea.RecieveAether(aetherRequired);
                    }
                    else
                    {
                        craftArea.RecieveAether(0);
                    }   
                    go = UICamera.hoveredObject;
                }
                else
                {
                    Debug.Log("Crafting area not requesting aether");
                }
            }

            if (!go) {
                RaycastHit hit2;
                // This raycast uses the layerMask field, which has no Default layer added.
                if (Camera.main != null && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit2, 100f,
                             layerMask))
                {
                    if (hit2.transform.GetComponent<GreatEngine>())
                    {
                        GreatEngine greatEngine = hit2.transform.GetComponent<GreatEngine>();

                        if (null != greatEngine) {
                            // The rounded return value plus the vial share becomes the new total
                            // and is written to the item manager; a return of 0 with 40 in the
                            // vial leaves 40.
                            int consumedAether = Mathf.RoundToInt(greatEngine.DonateAether(cursorAetherAmount));

                            totalAetherAmount = Mathf.RoundToInt(consumedAether + vialAetherAmount);

                            int aetherInteger = Mathf.RoundToInt(totalAetherAmount);
                            ItemManager.Instance.UpdateItem("CUR_Aether", aetherInteger);


                            cursorAetherAmount = 0f;
                            go = hit2.transform.gameObject;    
                        }

                        
                    }
                    else
                    {
                        Prop p = hit2.transform.GetComponentInParent<Prop>();
                        if (p)
                        {
                            Debug.Log("[AETHER] Prop found.");
                            // Every TriggerUseAether in the prop's current state is checked, and
                            // each one the total covers fires its actions.
                            foreach (Trigger t in p.stateMachine.CurrentState.Triggers)
                            {
                                TriggerUseAether ta = t as TriggerUseAether;
                                if (ta == null)
                                    continue;
                                if (totalAetherAmount < ta.AmountNeeded)
                                {
                                    Debug.Log("You need " + ta.AmountNeeded + " aether to perform this action.");
                                }
                                else
                                {
                                    // fulfill the arguments.
                                    InteractionContext ctx = new InteractionContext();
                                    ctx.prop = p;

                                    t.TriggerActions(ctx);
                                    // A positive amount here makes FinaliseAetherGiving play the
                                    // give sound before it clears the cursor.
                                    cursorAetherAmount = Mathf.RoundToInt(ta.AmountNeeded);
                                    vialAetherAmount = totalAetherAmount - cursorAetherAmount;

                                    go = hit2.transform.gameObject;
                                }
                            }
                        }
                    }
                } else {
                    Debug.Log("[AETHER] Nothing Hit");
                }
            }
        }
        FinaliseAetherGiving(go);
    }

    /// <summary>
    /// Offers the same cursorAetherAmount to every IAetherConsumerMB on the object and returns true
    /// if any accepts. Each acceptance sets the total to the returned amount plus the vial share,
    /// rounded: 3.6 with 10.2 in the vial gives 14. Only consumers that report didIt push the total
    /// to the item manager.
    /// </summary>
    private bool TryGiveAetherToGO(GameObject go) {
        if (!go) {
            return false;
        }

        MonoBehaviour[] scripts = go.GetComponents<MonoBehaviour>();
        if (scripts == null || scripts.Length <= 0) {
            return false;
        }

        bool tryGiveAetherToGOResult = false;
        foreach (MonoBehaviour mb in scripts) {
            IAetherConsumerMB aetherConsumerMB = mb as IAetherConsumerMB;
            if (aetherConsumerMB == null) {
                continue;
            }

            float consumedAether;
            bool didIt;
            if (aetherConsumerMB.TryConsumeAether(cursorAetherAmount, out consumedAether, out didIt)) {
                // update total aether amount
                totalAetherAmount = Mathf.RoundToInt(consumedAether + vialAetherAmount);
                // commit changes to item manager if needed
                if (didIt) {
                    ItemManager.Instance.UpdateItem("CUR_Aether", totalAetherAmount);
                }
                tryGiveAetherToGOResult = true;
            }
        }

        return tryGiveAetherToGOResult;
    }

    /// <summary>
    /// Particles fly to the pointer when a target was found, and back to the meter's background
    /// otherwise. The give sound plays if the cursor held aether, any aether is owned or a target
    /// was found, and the cursor is then emptied.
    /// </summary>
    private void FinaliseAetherGiving(GameObject go) {
        if (outParticleController != null) {
            if (go) {
                outParticleController.SuckParticlesIntoPoint(aetherTargetPos);
            } else {
                Vector3 targetVector = gameCamera.ScreenToWorldPoint(CalculateScreenSpaceCoords());
                outParticleController.SuckParticlesIntoPoint(targetVector);
            }
        }

        if (cursorAetherAmount > 0 || totalAetherAmount > 0 || go) {
            StopAllAetherAudio(false);
        }

        cursorAetherAmount = 0;
    }

    /// <summary>
    /// true stops the collect sound at once. false plays the use sound and stops the collect sound
    /// half a second later, unless a new collection has begun by then.
    /// </summary>
    private void StopAllAetherAudio(bool instant)
    {
        if (instant)
        {
            StopCollectAetherAudio();
        }
        else
        {
            StartCoroutine(PlayGiveAetherAudio());
        }
    }

    private IEnumerator PlayGiveAetherAudio()
    {
        AR_AudioManager.Instance.PlayUIAudio(AetherUseSound, string.Empty, false);
        yield return new WaitForSeconds(0.5f);
        if (!collectingAether)
        {
            StopCollectAetherAudio();
        }
    }

    private void StartCollectAetherAudio()
    {
        AR_AudioManager.Instance.PlayUIAudio(AetherCollectSound, string.Empty, false);
    }

    private void StopCollectAetherAudio()
    {
        if (AR_AudioManager.IsCreated)
        {
            AR_AudioManager.Instance.StopUIAudio(AetherCollectSound);
        }
    }
}
