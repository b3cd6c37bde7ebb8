/*
 * Press-and-hold control that charges a craft. While pressed on a ready panel, InjectProgress
 * rises by elapsed seconds; on release it falls at twice that rate back to 0. Every frame the
 * progress scrubs three animations (meter, overlay and camera) by pinning their normalized time.
 * Pressing also shakes the meter and camera and spawns an aether particle, while releasing removes
 * the shake and recentres them. Reaching 1 calls Craft, which resets the charge and plays the
 * crafting area's Complete animation.
 */
using UnityEngine;
using System.Collections;

public class InjectAether : MonoBehaviour {
    public UICraftingPanel CraftingPanel;
    private GameObject Aethermeter;
    private GameObject overlay;
    private GameObject CraftingCamera;
    private bool goUp;
    /// <summary>
    /// Holding takes about 1 s to go from 0 to 1; releasing from 1 takes 0.5 s to drain.
    /// </summary>
    [Range(0,1)]
    public float InjectProgress;
    private string aetherAnim = "Aethermeter Shake";
    private string overlayAnim = "Go Purple";
    private string camAnim = "Crafting Vertigo";

    /// <summary>
    /// Shake distance used on each axis for both the meter and the camera.
    /// </summary>
    public float amt = 5;

    private void Start() {
        Aethermeter = UIGamePanelManager.Instance.TheHUD.UIAetherMeter.gameObject;
        overlay = CraftingPanel.Overlay;
        CraftingCamera = CraftingPanel.CraftingCamera;
    }

    private void OnPress(bool isDown) {
        // A release, or a press while the panel isn't ready, both run Uninject.
        if(isDown && CraftingPanel.isReady) {
            Inject();
        } else {
            Uninject();
        }
    }

    private void Inject() {
        goUp = true;
        // Options for iTween: a 1 s shake in local space with the same extent on all three axes.
        Hashtable o = new Hashtable();
        o.Add("time", 1);
        o.Add("islocal", true);
        o.Add("amount", new Vector3(amt, amt, amt));



        iTween.ShakePosition(Aethermeter, o);
        iTween.ShakePosition(CraftingCamera, o);

        GameObject f = Resources.Load("Prefabs/Particles/Aether") as GameObject;
        if(f == null) {
            return;
        }
        f.layer = gameObject.layer;

        // The particle spawns one unit up and one unit forward of the crafting area's anim
        // transform, using the prefab's own rotation.
        var part = (GameObject)Instantiate(f, CraftingPanel.CraftingArea.anim.transform.position + Vector3.up + Vector3.forward, f.transform.rotation);
    }

    private void Uninject() {
        goUp = false;
        // Destroying the iTween component stops a shake part-way. Both objects are then put back
        // at local zero, which is taken as their resting position.
        Destroy(Aethermeter.GetComponent<iTween>());
        Aethermeter.transform.localPosition = Vector3.zero;

        Destroy(CraftingCamera.GetComponent<iTween>());
        CraftingCamera.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Plays the three animations at normal speed and adds the same shake and particle as a press,
    /// without touching goUp or the progress.
    /// </summary>
    public void CraftingAnimations() {
        Aethermeter.animation.Play(aetherAnim);
        overlay.animation.Play(overlayAnim);
        CraftingCamera.animation.Play(camAnim);

        Hashtable o = new Hashtable();
        o.Add("time", 1);
        o.Add("islocal", true);
        o.Add("amount", new Vector3(amt, amt, amt));

        iTween.ShakePosition(Aethermeter, o);
        iTween.ShakePosition(CraftingCamera, o);

        GameObject f = Resources.Load("Prefabs/Particles/Aether") as GameObject;
        if(f == null) {
            return;
        }
        f.layer = gameObject.layer;

        var part = (GameObject)Instantiate(f, CraftingPanel.CraftingArea.anim.transform.position + Vector3.up + Vector3.forward, f.transform.rotation);
    }

    private void Update() {
        // When not pressed and already empty, the frame is skipped so the animations are not
        // re-sampled.
        if(!goUp && InjectProgress <= 0) {
            return;
        }

        if(goUp) {
            InjectProgress += Time.deltaTime;
        } else {
            // Draining is clamped at 0; for example, releasing at 0.6 reaches 0 after 0.3 s.
            InjectProgress = Mathf.Clamp(InjectProgress - (Time.deltaTime * 2), 0, 1);
        }

        if(InjectProgress >= 1f) {
            Craft();
        } else if(InjectProgress <= 0) {
            Aethermeter.animation.Play("Highlight");
        }

        // Speed 0 plus normalizedTime holds each animation at the frame matching the progress; for
        // example, 0.5 shows the midpoint.
        Aethermeter.animation[aetherAnim].speed = 0;
        Aethermeter.animation.Play(aetherAnim);
        Aethermeter.animation[aetherAnim].normalizedTime = InjectProgress;

        overlay.animation[overlayAnim].speed = 0;
        overlay.animation.Play(overlayAnim);
        overlay.animation[overlayAnim].normalizedTime = InjectProgress;

        CraftingCamera.animation[camAnim].speed = 0;
        CraftingCamera.animation.Play(camAnim);
        CraftingCamera.animation[camAnim].normalizedTime = InjectProgress;
    }

    private void Craft() {
        // Clearing goUp means that holding on after a craft does nothing until the next press
        // event.
        goUp = false;
        InjectProgress = 0;
        CraftingPanel.CraftingArea.PlayCraftingAnimation("Complete");
        
        Aethermeter.animation.Stop();
        Aethermeter.GetComponentInChildren<AnimatedColor>().color = Color.white;
    }
}
