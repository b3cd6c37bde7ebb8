/*
 * Shakes a transform by setting its local x and y to a random offset each frame, scaled by a
 * strength that decays over time. When the shake ends, it sets the transform's world position to
 * the camera position captured when the shake began. Pressing A starts a shake of 0.5.
 */
using UnityEngine;
using System.Collections;

public class CameraShakeTwoDimensions : MonoBehaviour
{
    
    public float shake = 0f; 
    public float ShakeAmount = 1f;
    public float decreaseFactor = 1f;
    private Vector3 startingPosition = Vector3.zero;
    private Vector3 originalPos;
	
    public Camera _cam;
    public Transform shakePoint;

    public Camera cam
    {
        get
        {
            if (_cam == null)
            {
                _cam = GetComponentInParent<Camera>();
            }
            return _cam;
        }
    }
	
    /// <summary>
    /// The rest position is captured only when no shake is running, so a call made during a shake
    /// keeps the first captured position.
    /// </summary>
    public void Shake (float amount)
    {
        if (shake <= 0)
        {
            originalPos = cam.transform.position;
        }
        shake = amount;
        StartCoroutine (Shake ());
    }

    void Awake()
    {
        if (shakePoint == null)
        {
            shakePoint = transform;
        }
    }

    IEnumerator Shake ()
    {
        while (shake > 0)
        {
            Vector3 newShakePosition = Random.insideUnitSphere * ShakeAmount * shake;
            newShakePosition.z = startingPosition.z; //We don't want to affect the forward trajectory
            shakePoint.transform.localPosition = newShakePosition;
			
            // With the default factors, Shake(10f) decays for about ten seconds.
            shake -= Time.deltaTime * decreaseFactor;
            yield return null;
        }
        shake = 0f;
        shakePoint.position = originalPos;
    }
    void Update(){
        if(Input.GetKeyDown(KeyCode.A)){
            Shake(0.5f);
        }
    }
}
