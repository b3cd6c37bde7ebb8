using UnityEngine;
using System.Collections;
using InteractionSystem.Actions;

public class ExplorableRoomCamera : MonoBehaviour
{

    /* Following the player around the room as well as scrolling around.
    */
    public bool usingZoom = true;
    public float zoomSpeed = 0.2f;

    // 0-1 float indicating the level of zoom from outside to in
    [Range(0, 1)]  
    public float zoomLevel;			// used to change the camera's position
    [Range(0, 1)]    
    private float zoomTarget;

    public Camera cam;
    private Camera crossFadeCam;	// Camera that is blended out

    public LocalPlayer playerTarget;		// The thing to follow around        

    public Vector3 defaultEuler;	         // value of angles        
    public float defaultFOV;
    public float defaultDistance = 12f;            // distance from target

    // Can be changed through Tweenposition/Rotation, adds to from/to
    public float DistanceOffset;
    public Vector3 EulerOffset;
    public float FOVOffset;
    public Vector3 ExtraRotOffset;
    public Vector3 ExtraPosOffset;


    public CutsceneCameraSettings DefaultCameraSettings;

    private Transform cutsceneTarget;

    private Transform lookTarget;
    private Vector3 lookOffset = new Vector3(0, 1, 0);

    private Vector3 cutsceneOffset;

    private Transform cachedTransform;

    private float cutsceneFOV = 60;

    // State at the last change, blended from
    Vector3 lastChangePos = Vector3.zero;
    Quaternion lastChangeRot = Quaternion.identity;
    float lastChangeFOV = 0;
    Transform lastChangeTarget = null;
    Transform lastChangeLookTarget = null;
    float lastChangeTime = -100;

    float currentBlendTime = 1.0f;      // How long a change should take
    iTween.EaseType currentEase = iTween.EaseType.easeInOutQuad;

    bool initialised = false;

    private Camera camera;

    /// <summary>
    /// At zoomTarget 1 this adds 20 to FOV, moves the camera 8 closer and pitches it by -10.
    /// </summary>
    public float offsetFOV
    {
        get
        {
            return 20 * zoomTarget;
        }
    }

    public float offsetDistance
    {
        get
        {
            return -8 * zoomTarget;
        }
    }

    public Vector3 offsetRot
    {
        get
        {
            return new Vector3(-10.0f, 0, 0) * zoomTarget;
        }
    }

    public Quaternion defaultAngle
    {
        get { return Quaternion.Euler(defaultEuler); }
    }

    /// <summary>
    /// Invoked by name, so renaming breaks the delayed call.
    /// </summary>
    void DisableAndNullCam()
    {
        // Called after crossfade has completed, deactivates the other camera and nulls it
        crossFadeCam.gameObject.SetActive(false);
        crossFadeCam = null;
    }

    // Tweenpositions
    public void BlendToTarget(float distOff, Vector3 rotOff, float fovOff, float time = -1, iTween.EaseType easingFunc = iTween.EaseType.EasingFunction)
    {
        // The current pose is the start of the blend, so a new request starts from wherever the
        // camera is, even partway through another blend.
        lastChangeTime = Time.time;
        lastChangePos = cachedTransform.position;
        lastChangeRot = cachedTransform.rotation;
        lastChangeFOV = cam.fieldOfView;

        // A negative time or EasingFunction means "not given", so the default settings are used.
        currentBlendTime = time < 0 ? DefaultCameraSettings.TimeToSwitch : time;
        currentEase = easingFunc == iTween.EaseType.EasingFunction ? DefaultCameraSettings.EasingFunc : easingFunc;

        DistanceOffset = distOff;
        EulerOffset = rotOff;
        FOVOffset = fovOff;
    }

    public void BlendToTarget(Transform target = null, float time = -1,
        iTween.EaseType easingFunc = iTween.EaseType.EasingFunction)
    {
        lastChangeTime = Time.time;
        lastChangePos = cachedTransform.position;
        lastChangeRot = cachedTransform.rotation;
        lastChangeFOV = cam.fieldOfView;

        // While a cross-fade is active the request is not applied. The other camera fades back
        // into this one over currentBlendTime, which is the value left by the earlier request, and
        // DisableAndNullCam then clears crossFadeCam.
        if (crossFadeCam)
        {
            // Don't accept other requests while a crossfade is happening
            gameObject.SetActive(true);
            StartCoroutine(ScreenWipe.use.CrossFadePro(crossFadeCam, cam, currentBlendTime));
            Invoke("DisableAndNullCam", currentBlendTime);
            return;
        }

        currentBlendTime = time < 0 ? DefaultCameraSettings.TimeToSwitch : time;
        currentEase = easingFunc == iTween.EaseType.EasingFunction ? DefaultCameraSettings.EasingFunc : easingFunc;

        // If a cutscene is already running, it is remembered and the new target replaces it. With
        // no new target, the remembered one is restored and forgotten. Otherwise the target is set
        // directly, and null means follow the player. Only one level is remembered.
        if (target && cutsceneTarget)
        {
            lastChangeTarget = cutsceneTarget;          // Used to blend back to target
            lastChangeLookTarget = lookTarget;

            cutsceneTarget = target;            // It's currently a cutscene, don't move to player    
        }
        else if (lastChangeTarget)                      // We've got a previous cutscene, back to that
        {
            cutsceneTarget = lastChangeTarget;
            lookTarget = lastChangeLookTarget;
            
            lastChangeTarget = null;
            lastChangeLookTarget = null;

        }
        else
        {
            cutsceneTarget = target;                    // Back to normal
        }

        // Default if tweening back a normal move
        if (cutsceneTarget && !target)
        {
            cutsceneFOV = 60;
            cutsceneOffset = Vector3.zero;
            lookOffset = Vector3.zero;
        }
        else
        {

            cutsceneFOV = DefaultCameraSettings.FOVTarget;
            cutsceneOffset = DefaultCameraSettings.PosOffset;
            lookOffset = DefaultCameraSettings.RotOffset;
        }

    }

    public void BlendToTarget(CutsceneCameraSettings camSettings, bool lookAtPlayer = false)
    {
        currentBlendTime = camSettings.TimeToSwitch;
        lastChangeTime = Time.time;
        lastChangePos = cachedTransform.position;
        lastChangeRot = cachedTransform.rotation;
        lastChangeFOV = cam.fieldOfView;

        if (crossFadeCam)
        {
            // Don't accept other requests while a crossfade is happening
            gameObject.SetActive(true);
            StartCoroutine(ScreenWipe.use.CrossFadePro(crossFadeCam, cam, currentBlendTime));
            Invoke("DisableAndNullCam", currentBlendTime);
            return;
        }

        // The position target's GameObject is activated. If it holds a camera, the two cameras
        // cross-fade and this camera's pose is left alone. If it has no camera, the normal blend
        // below runs with that object left active.
        if (camSettings.UseCrossFade)
        {
            var go = camSettings.PositionTarget.gameObject;              // First, activate the other camera
            go.SetActive(true);                                 // Deactivated normally
            Camera otherCam = go.camera;                        // Which one is the camera?
            if (otherCam)
            {
                StartCoroutine(ScreenWipe.use.CrossFadePro(cam, otherCam, camSettings.TimeToSwitch));
                crossFadeCam = otherCam;  // Save so it can be called after, or just be null if no crossfade
                return;
            }
            
        }

        Transform target = camSettings.PositionTarget;
        Transform lookTarget = lookAtPlayer ? playerTarget.transform : camSettings.LookAtTarget;

        if (target && cutsceneTarget)
        {
            lastChangeTarget = cutsceneTarget;          // Used to blend back to target
            lastChangeLookTarget = this.lookTarget;

            cutsceneTarget = target;                    // It's currently a cutscene, don't move to player
            this.lookTarget = lookTarget;               // May not be creating the rotation this frame, need to store            
        }
        else if (lastChangeTarget)                      // We've got a previous cutscene, back to that
        {
            cutsceneTarget = lastChangeTarget;
            this.lookTarget = lastChangeLookTarget;
            
            lastChangeTarget = null;
            lastChangeLookTarget = null;

        }
        else
        {
            cutsceneTarget = target;                    // Back to normal
            // Unity's bool test turns a destroyed look target into a real null.
            this.lookTarget = lookTarget ? lookTarget : null;
        }

        cutsceneOffset = camSettings.PosOffset;
        lookOffset = camSettings.RotOffset;
        cutsceneFOV = camSettings.FOVTarget;
        currentEase = camSettings.EasingFunc;

    }

    void Awake()
    {
        cachedTransform = transform;
    }

    float shake = 0f;
    float shakeAmount = 0f;
    float decreaseFactor = 0f;

    public void ShakeCamera(float shake, float shakeAmount, float decreaseFactor)
    {
        this.shake = shake;
        this.shakeAmount = shakeAmount;
        this.decreaseFactor = decreaseFactor;
    }

    public void ShakeCamera(CameraShakeDetails cameraShakeDetails)
    {
        this.shake = cameraShakeDetails.shake;
        this.shakeAmount = cameraShakeDetails.shakeAmount;
        this.decreaseFactor = cameraShakeDetails.decreaseFactor;
    }

    /// <summary>
    /// Gives a random offset up to shakeAmount while shake is above zero. shake drops by
    /// decreaseFactor per second, so 0.5 with factor 1 lasts about half a second, and factor 0
    /// never ends.
    /// </summary>
    Vector3 CameraShake()
    {
        Vector3 pos = new Vector3();
        if (shake > 0)
        {
            pos = Random.insideUnitSphere * shakeAmount;
            shake -= Time.deltaTime * decreaseFactor;
            return pos;
        }

        return Vector3.zero;

    }

    /// <summary>
    /// The scene's FOV and angles become the defaults. The camera is parked looking straight down
    /// for one frame. initialised is set only afterwards, so LateUpdate leaves it alone meanwhile,
    /// and the first blend starts from the pre-park position.
    /// </summary>
    public IEnumerator InitialiseCoroutine()
    {
        if (!initialised)
        {
            defaultFOV = cam.fieldOfView;       // Camera can be changed
            defaultEuler = cachedTransform.eulerAngles;

            lastChangePos = cachedTransform.position;
            lastChangeRot = defaultAngle;

            cachedTransform.position = new Vector3(0, 1000, 0);
            cachedTransform.eulerAngles = new Vector3(90, 0, 0);
            yield return null;

            cachedTransform.eulerAngles = defaultEuler; // Reset angles for positioning

            initialised = true;
        }
    }
    
    // Follow smoothly on late update
    void LateUpdate()
    {
        if (!playerTarget || !initialised)            // No player, no following
            return;

        if (cutsceneTarget)
        {
            float blendAmt = 1;
            // The blend amount is elapsed time over blend time, for example 0.5 s into a 1 s blend
            // gives 0.5. It keeps growing past 1, and a zero blend time jumps straight to the
            // goal.
            if (currentBlendTime > 0)           // Avoid 0 divisions
                blendAmt = (Time.time - lastChangeTime) / currentBlendTime;

            // The goal is recomputed each frame, so a moving cutscene target is tracked.
            cachedTransform.position = iTween.GetEasingFunction(lastChangePos, cutsceneTarget.TransformPoint(cutsceneOffset), blendAmt, currentEase);

            cam.fieldOfView = iTween.GetEasingFunction(lastChangeFOV, cutsceneFOV, blendAmt, currentEase); ;
            
            if (lookTarget)
            {
                
                var lookPos = lookTarget.position - transform.position;
                // Quaternion.Lerp clamps the amount to 0..1. The goal looks from the current
                // position to the look target, then turns by lookOffset.
                cachedTransform.rotation = Quaternion.Lerp(
                    lastChangeRot,
                    Quaternion.LookRotation(lookPos) * Quaternion.Euler(lookOffset), blendAmt);
            }
            else
            {
                cachedTransform.rotation = Quaternion.Lerp(lastChangeRot, cutsceneTarget.rotation, blendAmt);  // Just use the cutscene camera rotation
            }
        }
        else
        {
            // These three offsets are rewritten every following frame from zoomTarget. At 0 they
            // all become zero, so values set elsewhere for FOVOffset, DistanceOffset and
            // ExtraRotOffset do not last here.
            zoomTarget = 0;

            FOVOffset = offsetFOV;
            DistanceOffset = offsetDistance;
            ExtraRotOffset = offsetRot;

            Vector3 camPos = playerTarget.position + CameraShake();
            // The camera sits defaultDistance + DistanceOffset back along its view direction. With
            // euler (30,0,0) and distance 12, that is 6 above and about 10.4 behind the player.
            Vector3 finalPos = camPos - Quaternion.Euler(defaultEuler + EulerOffset) * Vector3.forward * (defaultDistance + DistanceOffset);
            
            // Use blending from last change
            float blendAmt = 1;
            if (currentBlendTime > 0)           // Avoid 0 divisions
                blendAmt = (Time.time - lastChangeTime) / currentBlendTime;

            cachedTransform.position = iTween.GetEasingFunction(lastChangePos, finalPos + ExtraPosOffset, blendAmt, currentEase);


            cam.fieldOfView = iTween.GetEasingFunction(lastChangeFOV, defaultFOV + FOVOffset, blendAmt, currentEase);

            // Calculate rotation
            cachedTransform.rotation = Quaternion.Lerp(lastChangeRot,
                Quaternion.Euler(defaultEuler + EulerOffset + ExtraRotOffset), blendAmt);


        }
    }

}
