/*
 * Tracks dye progress for the hat, mask and costume slots while the player sprays a selected dye
 * pack over the avatar. Each StartSpraying call on the right half of the screen adds points to one
 * slot and tints that slot's material partway toward the dye. Reaching totalFill commits the
 * colour inside a "DyeTime" transaction, consumes one dye and locks spraying until the mouse is
 * released. A coroutine drains points continuously, Update and the drain tick animate the gauges,
 * and a two-second RemoveAll timer resets everything once spraying calls stop.
 */
using System.Collections;
using Item;
using Requests;
using UnityEngine;
using static VisualAvatar;

public class WardrobePointsManager : MonoBehaviour
{
    #region Setup
    public WardrobeManagerPanel Manager;
    public GameObject resultantController;
    public Transform resultantControllerHatSpawnPoint;
    public Transform resultantControllerMaskSpawnPoint;
    public Transform resultantControllerCostumeSpawnPoint;
    public Animator tweenHat;
    public Animator tweenMask;
    public Animator tweenCostume;
    public TweenPosition DyeTimeLabelTween;
    public UISprite spriteHatBar;
    public UISprite spriteMaskBar;
    public UISprite spriteCostumeBar;
    public UISprite spriteSymbolHatBar;
    public UISprite spriteSymbolMaskBar;
    public UISprite spriteSymbolCostumeBar;
    public GameObject SpinCostume;
    public GameObject SpinMask;
    public GameObject SpinHat;
    /// <summary>
    /// Re-armed whenever no gauge has progress, so the spark plays at most once per dye-time
    /// session.
    /// </summary>
    private bool generateSpark;
    public GameObject DyeTimeSpark;
    public GameObject DyeTimeSparkSpawnPoint;
    /// <summary>
    /// Pixel x threshold set in Start; spraying left of it records details but adds no points.
    /// </summary>
    public int HalfScreenWidth;

    /// <summary>
    /// Last slot, colours and dye sprayed; StartSpraying() without arguments replays them to
    /// resume.
    /// </summary>
    private AttachmentSlot previousAttachmentSlot;
    private Item.UserItem previousDye;

    [SerializeField]
    private float HatPoints;

    [SerializeField]
    private float MaskPoints;

    [SerializeField]
    private float CostumePoints;

    /// <summary>
    /// Points a slot needs for a full dye; also the divisor for the blend ratio and gauge fill.
    /// </summary>
    [SerializeField]
    private float totalFill = 85f;
    /// <summary>
    /// Subtracted from each non-negative slot on every drain tick.
    /// </summary>
    [SerializeField]
    private float degredationRate = 0.2f;

    /// <summary>
    /// Set when a dye completes and cleared by Update on mouse release, so one drag cannot start a
    /// second dye.
    /// </summary>
    public bool lockDyeProcess;
    /// <summary>
    /// True after a spray call until the dye completes or is reset; gates resuming through
    /// StartSpraying().
    /// </summary>
    private bool sprayCanStillAvailable;
    private Color32 previousColorPrimary;
    private Color32 previousColorSecondary;


    /// <summary>
    /// Extra points per spray call, set through SetMultipler.
    /// </summary>
    public float multipler = 0;

    /// <summary>
    /// Feeds the gauge lerp factor in UpdateProgressBars.
    /// </summary>
    public float smoothing = 1f;

    /// <summary>
    /// True while the combined gauge fill is at least 0.01.
    /// </summary>
    public bool DyeTime = false;

    void Start()
    {
        // Draining runs for the lifetime of this component.
        StartCoroutine(DrainPoints());
        HalfScreenWidth = Screen.width / 2;
    }

    #endregion

    #region handle Spray
    public void StartSpraying(AttachmentSlot a, Color32 colorPrimary, Color32 colorSecondary, Item.UserItem selectedDye, bool canOnly = false)
    {
        if (lockDyeProcess)
            return;

        // Each call pushes the RemoveAll deadline two seconds ahead, so it fires only after
        // spraying calls stop.
        CancelInvoke("RemoveAll");
        Invoke("RemoveAll", 2);

        if (!Manager.CheckIfSlotIsEquipped(a))//if equipped item in appropriate slot is null
            return;

        // canOnly shows the can without the spray cloud.
        if (canOnly)
            Manager.SprayCan.SetState(true, false, colorPrimary, colorSecondary);
        else
            Manager.SprayCan.SetState(true, true, colorPrimary, colorSecondary);
        //we are in dye mode
        SetDetails(a, colorPrimary, colorSecondary, selectedDye);
        // Set before the screen-half check, so a spray on the left still allows resuming later.
        sprayCanStillAvailable = true;

        Vector3 mousePosition = Input.mousePosition;

        if (mousePosition.x <= HalfScreenWidth)//if mouse is not in the right side of the screen
            return;

        switch (a)
        {
            case AttachmentSlot.Hat:
                // Each call adds multipler plus one: the post-increment passes the value before
                // the +1, so with 10 points and multipler 0.6 the blend uses 10.6 and 11.6 is
                // stored.
                HatPoints += multipler;
                SetFillColor(spriteHatBar, spriteSymbolHatBar, colorPrimary);
                EvaluateTotalPoints(HatPoints++, a, colorPrimary, colorSecondary, Manager.HatRenderer, true);
                Manager.colorHat = colorPrimary;
                break;
            case AttachmentSlot.Mask:
                MaskPoints += multipler;
                SetFillColor(spriteMaskBar, spriteSymbolMaskBar, colorPrimary);
                EvaluateTotalPoints(MaskPoints++, a, colorPrimary, colorSecondary, Manager.MaskRenderer, true);
                Manager.colorMask = colorPrimary;
                break;
            case AttachmentSlot.Body:
                CostumePoints += multipler;
                SetFillColor(spriteCostumeBar, spriteSymbolCostumeBar, colorPrimary);
                EvaluateTotalPoints(CostumePoints++, a, colorPrimary, colorSecondary, Manager.BodyRenderer, false);
                Manager.colorCostume = colorPrimary;
                break;
        }
    }
    /// <summary>
    /// Resumes spraying with the stored slot, colours and dye; does nothing once the dye was
    /// completed, reset or never chosen.
    /// </summary>
    public void StartSpraying()
    {
        if (previousDye != null && sprayCanStillAvailable == true)
        {
            Manager.SprayCan.Spray(true);
            StartSpraying(previousAttachmentSlot, previousColorPrimary, previousColorSecondary, previousDye);
        }
    }
    private void SetDetails(AttachmentSlot a, Color32 color, Color32 colorSecondary, Item.UserItem selectedDye)
    {
        previousAttachmentSlot = a;
        previousColorPrimary = color;
        previousColorSecondary = colorSecondary;
        // Switching to a different dye discards progress on all slots.
        if (previousDye != selectedDye)
        {
            ResetAllPoints();
        }
        previousDye = selectedDye;
    }
    private void SetFillColor(UISprite fillColor, UISprite symbolColor, Color32 color)
    {
        // Forces the gauge colour opaque; the symbol gets the colour passed through
        // ChangeColorBrightness with -0.5.
        color.a = 255;
        fillColor.color = color;
        symbolColor.color = WardrobeColorHelper.ChangeColorBrightness(color, -0.5f);

    }
    private void EvaluateTotalPoints(float points, AttachmentSlot a, Color colorPrimary, Color colorSecondary, Renderer r, bool useColorOne = true)
    {
        // Below the threshold both material colours are blended from the slot's base colours in
        // proportion to points.
        if (points < totalFill)
        {
            Manager.WardrobeAvatar.SetColorOfAvatarMaterial(a, r, EvaluateNewColor(points, Manager.GetBaseColor(a), colorPrimary),
                EvaluateNewColor(points, Manager.GetBaseColor(a, false), colorSecondary));//blending 
        }
        // Reaching totalFill commits the dye between the transaction's Start and End: it is stored
        // in the item details, on the material and as the new base colour, then the popup shows
        // and the dye is consumed.
        if (points >= totalFill)
        {
            try
            {
                Singleton<RequestManager>.Instance.UserTransactionStack.Start(Singleton<GameCore>.Instance.SmartFox, "DyeTime", null);
                Manager.SetColorInItemDetails(a, colorPrimary, colorSecondary);
                Manager.WardrobeAvatar.SetColorOfAvatarMaterial(a, r, colorPrimary, colorSecondary);

                Manager.SetBaseColor(a, colorPrimary, colorSecondary);
                ShowResultant(a, colorPrimary, colorSecondary);
                // Resets all points, so later drain ticks and spray calls start from zero.
                DyeProcessCompleted();
                Manager.ApplyColorToAllAvatars(a, colorPrimary, colorSecondary);
                Singleton<RequestManager>.Instance.UserTransactionStack.End("DyeTime");
            }
            //we have used all the points, we have achieved sufficient saturation of colour. now color wheel displays resultant sprite 
            //avatar is also re-colored, as are all other avatars.
            catch (System.Exception ex)
            {
                Debug.LogError("Failed to complete dye time: " + ex);
            }
        }
    }

    private void RemoveAll()
    {
        // A click-selected item keeps its dye state past the idle timeout.
        if (!InventoryPanelTouchManager.Instance.SelectedByClick)
        {
            previousDye = null;
            sprayCanStillAvailable = false;
            HideAllPointBars();
            ResetAllPoints();
            Manager.SprayCan.SetState(false, false);
            Manager.ResetColor();
        }
    }
    #endregion

    #region points
    /// <summary>
    /// Spawns a fresh popup under the slot's spawn point on each call; other slots show none.
    /// </summary>
    void ShowResultant(AttachmentSlot a, Color c1, Color c2)
    {
        switch (a)
        {
            case AttachmentSlot.Body:
                var bodyObject = NGUITools.AddChild(resultantControllerCostumeSpawnPoint.gameObject, resultantController);
                bodyObject.GetComponent<WardrobeResultantController>().ShowResult(a, c1, c2);
                break;
            case AttachmentSlot.Mask:
                var maskObject = NGUITools.AddChild(resultantControllerMaskSpawnPoint.gameObject, resultantController);
                maskObject.GetComponent<WardrobeResultantController>().ShowResult(a, c1, c2);
                break;
            case AttachmentSlot.Hat:
                var hatobject = NGUITools.AddChild(resultantControllerHatSpawnPoint.gameObject, resultantController);
                hatobject.GetComponent<WardrobeResultantController>().ShowResult(a, c1, c2);
                break;
        }
    }

    void DyeProcessCompleted()
    {
        AR_AudioManager.Instance.PlaySound("SND_Wardrobe_DyingComplete", transform, 1f, 0f);
        // Must run before SwitchOffDyeTime, which clears previousDye.
        ConsumeDye(previousDye);
        Manager.SprayCan.ShowDyeDiscardAnimation();
        SwitchOffDyeTime();
        Manager.SprayCan.SetState(false, false);
        // Locks further spraying until Update sees the mouse released.
        lockDyeProcess = true;
        sprayCanStillAvailable = false;
    }

    public void SetMultipler(float multiplerAmount)
    {
        // A raw amount of 2 gives 0.6 extra points per spray call.
        multipler = multiplerAmount * 0.3f;
    }
    void Update()
    {
        UpdateProgressBars();
        // && binds tighter than ||, so this is a left release, or a right release in a frame where
        // the left button was not just pressed.
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) && !Input.GetMouseButtonDown(0))
        {
            lockDyeProcess = false;
            Manager.SprayCan.SetState(false);
            // Releasing while holding anything other than a dye pack ends dye time.
            if (InventoryPanelTouchManager.Instance.Selected)
            {
                Item.UserItem selectedDye = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
                if (!Manager.CheckIfItemCategoryIsType(selectedDye, ItemCategory.DyePack))
                {
                    SwitchOffDyeTime();
                }
            }
        }
        // Keeps the gauges hidden for the whole locked period, overriding what
        // ShowGaugesBasedOnPlayersEquipped showed.
        if (lockDyeProcess == true)
        {
            HideAllPointBars();
        }
    }
    IEnumerator DrainPoints()
    {
        while (true)
        {
            // Only non-negative values are drained, so a slot can dip one step below zero: 0.1
            // becomes -0.1 and then stays there.
            if (HatPoints >= 0) HatPoints -= degredationRate;
            if (CostumePoints >= 0) CostumePoints -= degredationRate;
            if (MaskPoints >= 0) MaskPoints -= degredationRate;
            UpdateProgressBars();
            // WaitForSeconds resumes at most once per frame, so the drain rate follows frame rate
            // whenever frames take longer than 0.01 s.
            yield return new WaitForSeconds(0.01f);
        }
    }
    #endregion

    #region other helper methods
    private void HideAllPointBars()
    {
        tweenCostume.SetBool("Show", false);
        tweenMask.SetBool("ShowMask", false);
        tweenHat.SetBool("Show", false);
    }
    private void ResetAllPoints()
    {
        HatPoints = 0;
        MaskPoints = 0;
        CostumePoints = 0;
        spriteSymbolMaskBar.color = spriteSymbolHatBar.color = spriteSymbolCostumeBar.color = Color.white;
    }
    void UnlockDyes()
    {
        lockDyeProcess = false;
        Manager.SprayCan.SetState(true, true);
    }
    void ConsumeDye(Item.UserItem selectedDye)
    {
        // Removes one unit of the dye by adding a negative amount.
        ItemManager.Instance.AddItem(selectedDye.ItemKey, -1);
    }
    #endregion

    #region color blending
    /// <summary>
    /// Resumes spraying on the given slot with the last dye; ignored while the right button is held
    /// or when the selected item is clothing.
    /// </summary>
    public void TryReestablishingLinkWithSprayCan(AttachmentSlot a)
    {
        if (Input.GetMouseButton(1))
            return;

        // Stored before the checks, so a resumed spray targets the newly given slot.
        previousAttachmentSlot = a;
        Item.UserItem selectedDye = null;

        if (InventoryPanelTouchManager.Instance.Selected)
        {
            selectedDye = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
        }
        if (selectedDye != null && Manager.CheckIfItemCategoryIsType(selectedDye, ItemCategory.Clothes))
        {
            return;
        }
        StartSpraying();


    }
    public void SwitchOffDyeTime()
    {
        previousDye = null;
        sprayCanStillAvailable = false;
        HideAllPointBars();
        ResetAllPoints();
        DyeTimeLabelTween.PlayReverse();
        Manager.SprayCan.SetState(false, false);
        Manager.ResetColor();
        // Cancelling the pending RemoveAll avoids a second reset and the ResetColor call it would
        // make.
        CancelInvoke("RemoveAll");
    }
    /// <summary>
    /// Linear blend: with totalFill 85 and 42.5 points the ratio is 0.5, giving the midpoint of
    /// base and dye; alphas are forced to 1 so the result is opaque.
    /// </summary>
    Color EvaluateNewColor(float points, Color baseColor, Color newColor)
    {
        baseColor.a = 1f;
        newColor.a = 1f;
        float ratio = points / totalFill;
        float baseRatio = 1.0f - ratio;
        Color finalColor = (newColor * ratio) + (baseColor * baseRatio);
        finalColor.a = 1;
        return finalColor;
    }
    #endregion
    void UpdateProgressBars()
    {
        float costumeFill = CostumePoints / totalFill;
        float maskFill = MaskPoints / totalFill;
        float hatFill = HatPoints / totalFill;

        // With smoothing 1 the lerp factor is sin(0.1π) ≈ 0.31, so each call closes about 31% of
        // the gap to the target; this runs from both Update and the drain tick.
        spriteCostumeBar.fillAmount = Mathf.Lerp(spriteCostumeBar.fillAmount, costumeFill, Mathf.Sin(smoothing * 3.1415927f * 0.1f));
        spriteHatBar.fillAmount = Mathf.Lerp(spriteHatBar.fillAmount, hatFill, Mathf.Sin(smoothing * 3.1415927f * 0.1f));
        spriteMaskBar.fillAmount = Mathf.Lerp(spriteMaskBar.fillAmount, maskFill, Mathf.Sin(smoothing * 3.1415927f * 0.1f));

        // Spinners rotate by -360 degrees times the bar fill, a full turn at fill 1.
        SpinCostume.transform.rotation = Quaternion.Euler(0, 0, spriteCostumeBar.fillAmount * 360 * -1);
        SpinHat.transform.rotation = Quaternion.Euler(0, 0, spriteHatBar.fillAmount * 360 * -1);
        SpinMask.transform.rotation = Quaternion.Euler(0, 0, spriteMaskBar.fillAmount * 360 * -1);

        // A combined fill of 0.01 equals 0.85 points at totalFill 85.
        DyeTime = ((costumeFill + maskFill + hatFill) >= 0.01) ? true : false;

        ShowGaugesBasedOnPlayersEquipped();
    }
    public void GenerateDyeTimeSpark()
    {
        // The spark is placed at the spawn point's origin and each child particle system is
        // started.
        GameObject g = Instantiate(DyeTimeSpark) as GameObject;
        g.transform.parent = DyeTimeSparkSpawnPoint.transform;
        g.transform.localPosition = Vector3.zero;
        ParticleSystem[] pH = g.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ph in pH)
        {
            ph.Play();
        }
    }
    void ShowGaugesBasedOnPlayersEquipped()
    {
        // With no progress the gauges hide and the spark is re-armed.
        if (!DyeTime)
        {
            DyeTimeLabelTween.PlayReverse();
            tweenHat.SetBool("Show", false);
            tweenMask.SetBool("ShowMask", false);
            tweenCostume.SetBool("Show", false);
            generateSpark = true;
        }
        else
        {
            DyeTimeLabelTween.PlayForward();
            // The costume gauge always shows; hat and mask gauges only when that slot has an item
            // equipped.
            tweenCostume.SetBool("Show", true);
            if (Manager.currentlyEquippedHat == null)
            {
                tweenHat.SetBool("Show", false);
            }
            else
            {
                tweenHat.SetBool("Show", true);
            }
            if (Manager.currentlyEquippedMask == null)
            {
                tweenMask.SetBool("ShowMask", false);
            }
            else
            {
                tweenMask.SetBool("ShowMask", true);
            }
            // Fires once per session, only for a dye pack selected by dragging rather than
            // clicking, delayed by 0.05 s.
            if (generateSpark && InventoryPanelTouchManager.Instance.SelectedItem != null &&
                Manager.CheckIfItemCategoryIsType(InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem, ItemCategory.DyePack) && !InventoryPanelTouchManager.Instance.SelectedByClick)
            {
                Invoke("GenerateDyeTimeSpark", 0.05f);
                generateSpark = false;
            }
        }
    }
}
