/*
 * Keeps this object pinned to the main camera's origin every frame and blinks its renderer,
 * toggling visibility each time flashFrequency seconds have passed.
 */
using UnityEngine;

public class CameraFlashes : MonoBehaviour
{
    public float flashFrequency = 0.5f;

    public Renderer myRenderer;

    public float flashTimer;

    public Camera myCamera;

    void Awake()
    {
        myCamera = Camera.main;
        if (myCamera != null)
        {
            // And reset certain transform properties
            transform.parent = myCamera.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

    }

    void LateUpdate()
    {
        if (myCamera != null)
        {
            // We set the transform to the camera transform
            transform.parent = myCamera.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }


        flashTimer += Time.deltaTime;

        // With the default 0.5 the renderer flips every half second, so a full on-off cycle takes
        // one second; the timer resets to zero, dropping any overshoot.
        if (flashTimer >= flashFrequency)
        {
            myRenderer.enabled = !myRenderer.enabled;

            flashTimer = 0;
        }
    }
}
