/*
 * Drives the spray can visuals and sound for the wardrobe dye process. While spraying is set,
 * Update emits particles from each of the eight systems every frame. The SetState overloads toggle
 * can visibility, the spray flag and the looping sound; the four-argument one also recolours the
 * particles when the can or cloud state changes and clears the inventory selection when the can is
 * hidden. ShowDyeDiscardAnimation spawns an empty bottle at the pointer and tweens it away.
 */
using UnityEngine;
public class WardrobeSpraycan : MonoBehaviour
{
    public ParticleSystem SprayCloudParticleSystem;
    public ParticleSystem SprayStreamParticleSystem;
    public ParticleSystem SpraySecondaryEmbers;
    public ParticleSystem SpraySecondaryUpwardJet;
    public ParticleSystem SpraySecondaryDownwardJet;
    public ParticleSystem SmokePuff;
    public ParticleSystem SprayPuddle;
    public ParticleSystem SprayPuddleSecondary;
    public GameObject SprayCan;
    public UITexture SprayCanTexture;
    public GameObject SprayCloud;
    public GameObject EmptySprayBottle;
    public bool spraying = false;
    public Color CurrentCloudColor = Color.cyan;
    public bool showCan = false;
    bool playingSound;
    public GameObject ParentObject;

    // Use this for initialization
    void Start()
    {
        SprayCan.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

        if (spraying == true)
        {
            // One particle per system per frame, two for the smoke puff, so density follows frame
            // rate.
            SprayCloudParticleSystem.Emit(1);
            SprayStreamParticleSystem.Emit(1);
            SpraySecondaryEmbers.Emit(1);
            SpraySecondaryUpwardJet.Emit(1);
            SpraySecondaryDownwardJet.Emit(1);
            SprayPuddle.Emit(1);
            SprayPuddleSecondary.Emit(1);
            SmokePuff.Emit(2);
        }
    }

    public void Spray(bool s)
    {
        // Logs the state before it is replaced.
        Debug.Log("spraying state " + spraying);
        spraying = s;
    }

    public void SetSprayCanColor(Color color, Color secondaryColor)
    {


        color.a = 255;
        // Clearing live cloud and stream particles stops particles of the previous colour from
        // lingering.
        SprayCloudParticleSystem.Clear();
        SprayStreamParticleSystem.Clear();
        SprayPuddle.startColor = color;
        SprayPuddleSecondary.startColor = secondaryColor;
        SpraySecondaryEmbers.startColor = secondaryColor;
        // sharedMaterial is used by every renderer with that material, so these SetColor calls
        // affect all of them, not only this can.
        SpraySecondaryEmbers.renderer.sharedMaterial.SetColor("_MainTex", secondaryColor);
        // Cloud at 0.7 alpha, stream at 0.5, secondary jets and smoke at 0.3, so the layers go
        // from dense to faint.
        color.a = 0.7f;
        SprayCloudParticleSystem.renderer.sharedMaterial.SetColor("_MainTex", color);
        SprayCloudParticleSystem.startColor = color;
        color.a = 0.5f;
        SprayStreamParticleSystem.renderer.sharedMaterial.SetColor("_MainTex", color);
        SprayStreamParticleSystem.startColor = color;

        secondaryColor.a = 0.3f;
        SpraySecondaryDownwardJet.startColor = secondaryColor;
        SpraySecondaryUpwardJet.startColor = secondaryColor;
        SpraySecondaryDownwardJet.renderer.sharedMaterial.SetColor("_MainTex", secondaryColor);
        SmokePuff.renderer.sharedMaterial.SetColor("_MainTex", secondaryColor);
        SmokePuff.startColor = secondaryColor;
    }

    public void SetState(bool SprayCanOn, bool SprayCloudOn, Color color, Color colorSecondary)
    {
        // Recolouring and reactivation run only when the requested can or cloud state differs from
        // the current objects; otherwise only the sound is updated.
        if (SprayCan.activeSelf != SprayCanOn || SprayCloudOn != SprayCloud.activeSelf)
        {
            SprayCan.SetActive(SprayCanOn);
            Spray(SprayCloudOn);
            SetSprayCanColor(color, colorSecondary);
            CurrentCloudColor = color;
            spraying = SprayCloudOn;
        }

        // Runs on every call so the sound follows SprayCloudOn even when the visuals are
        // unchanged.
        SetSprayCanSound(SprayCloudOn);

        // Hiding the can also clears the inventory selection.
        if (SprayCanOn == false)
        {
            InventoryPanelTouchManager.Instance.Deselect();
        }
    }
    /// <summary>
    /// Leaves colours and the selection untouched, unlike the four-argument overload.
    /// </summary>
    public void SetState(bool SprayCanOn, bool SprayCloudOn)
    {
        SprayCan.SetActive(SprayCanOn);
        spraying = SprayCloudOn;
        SetSprayCanSound(SprayCloudOn);
    }
    public void SetState(bool SprayCloudOn)
    {
        spraying = SprayCloudOn;
        SetSprayCanSound(SprayCloudOn);
    }

    /// <summary>
    /// playingSound keeps the looped clip from being started twice or stopped when idle.
    /// </summary>
    private void SetSprayCanSound(bool SprayCloudOn)
    {
        if (SprayCloudOn == true && playingSound == false)
        {
            AR_AudioManager.Instance.PlayUIAudio("SprayCan", string.Empty, false, 0f);
            playingSound = true;
        }
        else if (SprayCloudOn == false && playingSound == true)
        {
            AR_AudioManager.Instance.StopUIAudio("SprayCan", 0f);
            playingSound = false;
        }
    }

    public void ShowDyeDiscardAnimation()
    {
        // Converts the pointer's screen position through the camera that renders this object's
        // layer, so the bottle appears under the pointer.
        Vector2 pos = Input.mousePosition;
        Camera mainCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        Vector3 worldPos = mainCamera.ScreenToWorldPoint(pos);
        GameObject o = NGUITools.AddChild(ParentObject, EmptySprayBottle);
        o.transform.position = worldPos;
        TweenPosition t = o.GetComponent<TweenPosition>();
        t.from = o.transform.localPosition;
        // The tween starts at the spawn point and ends offset by 2000 on x and 600 on y.
        Vector2 finalpos = new Vector2(o.transform.position.x + 2000, o.transform.position.y + 600);
        t.to = finalpos;
        t.PlayForward();

    }

}
