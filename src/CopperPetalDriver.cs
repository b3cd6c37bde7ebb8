/*
 * Drives the airship model each frame by easing propeller speed, propeller direction, balloon
 * inflation and extra weight toward targets set by the public setters, then deriving everything
 * else from those eased values. Propeller speed feeds the spin, the speed-stream particles, the
 * _FuelIntensity shader value, the engine camera shake, the ground rotation and the audio.
 * Inflation and weight decide how far below the craft the ground sits. Each setter takes an
 * optional rate and an immediate flag, and the HasFinished properties report when eased values
 * reach their targets. Start collects materials and starts an audio coroutine that must finish
 * before AudioUpdate does anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CopperPetalDriver : MonoBehaviour
{
    [SerializeField] [Header("Propeller Speed")]
    Transform propellerBone;

    [SerializeField] float maxSpeed = 50.0f;

    [SerializeField] float acceleration = 1.0f;

    /// <summary>
    /// Fraction of maxSpeed the propeller eases toward; a value of 1 spins it at maxSpeed degrees
    /// per second.
    /// </summary>
    public float targetSpeedPer;

    /// <summary>
    /// The eased value used each frame; HasFinishedPropAcc compares it to targetSpeedPer with exact
    /// equality, which holds because easing clamps onto the target.
    /// </summary>
    float currentSpeedPer;

    public ParticleSystem speedStream;

    [Header("Race Track")]
    public GameObject raceTrack;
    public GameObject finishLine;


    [SerializeField] [Header("Propeller Direction")]
    Animator propDirAnimator;

    [SerializeField] string xPropertyName = "Horizontal";

    [SerializeField] string yPropertyName = "Vertical";

    /// <summary>
    /// Per-axis easing rate in units per second, x for the horizontal animator parameter and y for
    /// the vertical; the direction setters overwrite a component only when given a positive rate.
    /// </summary>
    [SerializeField] Vector2 dirTurnSpeed;

    public Vector2 targetDirPer;

    Vector2 currentDirPer;

    [SerializeField] [Header("Balloon Inflation")]
    SkinnedMeshRenderer skinnedMeshRenderer;

    [SerializeField] Vector2 inflationSpeed;

    /// <summary>
    /// x is the left balloon and y the right, each a fraction where 1 means fully inflated and
    /// gives blend shape weight 0.
    /// </summary>
    [SerializeField] Vector2 targetInflationPer;

    Vector2 currentInflationPer;

    [Header("Weight Control")]
    public float targetAdditionalWeight;

    /// <summary>
    /// Subtracted directly from the ground height, so it is in the same units as maxGroundHeight.
    /// </summary>
    float currentAdditionalWeight;

    public float weightLossSpeed = 1.0f;

    [SerializeField] [Header("Ground")]
    Transform ground;

    [SerializeField] string groundOffsetProperty = "_Offset";

    [SerializeField] float propToSpeedConversion = 200.0f;

    [SerializeField] float maxGroundHeight = 100.0f;
    float offset;

    /// <summary>
    /// Lowest height the ground may be placed at, whatever the weight or sine motion.
    /// </summary>
    [SerializeField] float initialGroundOffset = 100.0f;

    public float maxAmbientMotionDegree = 0.5f;

    public float maxAmbientMotionSpeed = 0.5f;

    [Header("Engine")]
    public CameraShakeDetails engineChug;

    public float engineChugFrequency;

    float engineTimer;

    public float maxShakeAmount = 0.05f;

    float engineConditionPer;

    public Color fogRockFuelColour;

    public Color aetherFuelColour;

    public Color coalFuelColour;

    public enum Fuel  { FogRock, Aether, Coal }

    /// <summary>
    /// Built-in camera shake state: shake counts down by decreaseFactor per second, and while it is
    /// positive the offset is random within shakeAmount.
    /// </summary>
    float shake;

    float shakeAmount;

    float decreaseFactor;

    public Camera camera;

    /// <summary>
    /// Captured in Start; shake offsets are added to this each frame instead of accumulating on the
    /// camera.
    /// </summary>
    Vector3 originalCamPos;

    [Header("Stunts")]
    public Animation stuntCopperPetal;

    [SerializeField] [Header("Audio")]
    AnimationCurve propPitchCurve;

    [SerializeField] AnimationCurve enginePitchCurve;

    [SerializeField] AnimationCurve engineVolumeCurve;

    [SerializeField] AnimationCurve blusterVolumeCurve;

    [SerializeField] AnimationCurve wavesVolumeCurve;

    [SerializeField] string propellerSoundGroup;

    [SerializeField] string engineSoundGroup;

    [SerializeField] string blusterSoundGroup;

    [SerializeField] string humSoundGroup;

    [SerializeField] string wavesSoundGroup;

    /// <summary>
    /// Groups muted together when the propeller stops; the waves group stays out because its volume
    /// follows ground height instead.
    /// </summary>
    List<string> movementSoundGroups = new List<string>();

    /// <summary>
    /// These hold last frame's state so AudioUpdate can detect changes.
    /// </summary>
    bool speedChanging;
    bool moving;
    bool audioInitialized;

    public ExplorableRoomLogic explorableRoomLogic;

    /// <summary>
    /// Per-renderer material instances gathered in Start that receive the _FuelIntensity, _Heat and
    /// _FuelColor values.
    /// </summary>
    List<Material> allMaterials = new List<Material>();

    void PropellerSpeedUpdate()
    {
        if (propellerBone == null)
        {
            Debug.Log("Propeller Bone Not Assigned");
            return;
        }

        // Steps toward the target by acceleration per second and clamps on overshoot: acceleration
        // 1 at 60 fps adds about 0.0167 per frame, so 0 to 1 takes one second. After a clamp the
        // values are equal, so the second check cannot undo the first.
        if (currentSpeedPer < targetSpeedPer)
        {
            currentSpeedPer += acceleration * Time.deltaTime;
            if (currentSpeedPer > targetSpeedPer)
            {
                currentSpeedPer = targetSpeedPer;
            }
        }

        if (targetSpeedPer < currentSpeedPer)
        {
            currentSpeedPer -= acceleration * Time.deltaTime;
            if (targetSpeedPer > currentSpeedPer)
            {
                currentSpeedPer = targetSpeedPer;
            }
        }

        // Spins about local up at currentSpeedPer × maxSpeed degrees per second, e.g. 0.5 × 50 =
        // 25.
        propellerBone.Rotate(Vector3.up * (currentSpeedPer * maxSpeed) * Time.deltaTime);

        // Above 60% speed the stream is started only if it isn't already playing, so it isn't
        // restarted every frame; at or below that, Stop is called every frame.
        if (currentSpeedPer > 0.6f)
        {
            if (speedStream.isPlaying == false)
            {
                speedStream.Play();
            }
        }
        else
        {
            speedStream.Stop();
        }
    }

    /// <summary>
    /// Assigns a desired propeller speed - immediately or with defined acceleration.
    /// </summary>
    public void SetPropellerSpeedPer(float percentage, bool immediate, float acc)
    {
        // A rate of zero or less keeps the previous acceleration, so callers can pass 0 to change
        // only the target.
        if (acc > 0)
        {
            acceleration = acc;
        }

        targetSpeedPer = percentage;
        // Immediate snaps the current value as well, so HasFinishedPropAcc is true at once and no
        // easing happens.
        if (immediate == true)
        {
            currentSpeedPer = percentage;
        }
    }

    /// <summary>
    /// If the desired propeller speed has been reached.
    /// </summary>
    public bool HasFinishedPropAcc
    {
        get { return (currentSpeedPer == targetSpeedPer); }
    }

    void FuelSpeedUpdate()
    {
        // Update the fuel speed based on the propellor speed.
        foreach (Material m in allMaterials)
        {
            // Full speed sends 2 and a stopped propeller sends 0.
            m.SetFloat("_FuelIntensity", (currentSpeedPer * 2.0f));
        }
    }

    /// <summary>
    /// Makes the race track visible.
    /// </summary>
    public void TurnOnRaceTrack()
    {
        if (raceTrack == null)
        {
            Debug.Log("Race Track Transform Missing");
            return;
        }

        raceTrack.gameObject.SetActive(true);
    }

    /// <summary>
    /// Makes the race track invisible.
    /// </summary>
    public void TurnOffRaceTrack()
    {
        if (raceTrack == null)
        {
            Debug.Log("Race Track Transform Missing");
            return;
        }

        raceTrack.gameObject.SetActive(false);
    }

    /// <summary>
    /// Makes the finish line visible.
    /// </summary>
    public void TurnOnFInishLine()
    {
        if (finishLine == null)
        {
            Debug.Log("Finish Line Missing");
            return;
        }

        finishLine.gameObject.SetActive(true);
    }

    /// <summary>
    /// Makes the finish line invisible.
    /// </summary>
    public void TurnOffFinishLine()
    {
        if (finishLine == null)
        {
            Debug.Log("Finish Line Missing");
            return;
        }

        finishLine.gameObject.SetActive(false);
    }

    void PropellerDirectionUpdate()
    {
        if (propDirAnimator == null)
        {
            Debug.Log("Propeller Direction Animator Missing");
            return;
        }
        
        // Each axis uses else-if and its own dirTurnSpeed component, so the two axes can finish at
        // different times.
        if (currentDirPer.x < targetDirPer.x) {
            currentDirPer.x += Time.deltaTime * dirTurnSpeed.x;
            if (currentDirPer.x > targetDirPer.x)
            {
                currentDirPer.x = targetDirPer.x;
            }
        }
        else if (currentDirPer.x > targetDirPer.x)
        {
            currentDirPer.x -= Time.deltaTime * dirTurnSpeed.x;
            if (targetDirPer.x > currentDirPer.x)
            {
                currentDirPer.x = targetDirPer.x;
            }
        }

        if (currentDirPer.y < targetDirPer.y)
        {
            currentDirPer.y += Time.deltaTime * dirTurnSpeed.y;
            if (currentDirPer.y > targetDirPer.y)
            {
                currentDirPer.y = targetDirPer.y;
            }
        }
        else if(currentDirPer.y > targetDirPer.y)
        {
            currentDirPer.y -= Time.deltaTime * dirTurnSpeed.y;
            if (targetDirPer.y > currentDirPer.y)
            {
                currentDirPer.y = targetDirPer.y;
            }
        }

        // Both parameters are written every frame, so other writes to them on this animator are
        // overwritten.
        propDirAnimator.SetFloat(xPropertyName, currentDirPer.x);
        propDirAnimator.SetFloat(yPropertyName, currentDirPer.y);
    }

    /// <summary>
    /// If both the horizontal and vertical directions have reached the target direction.
    /// </summary>
    public bool HasFinishedDirection
    {
        // Unity's Vector2 equality is approximate, so this is true once both axes are within a
        // tiny distance of their targets.
        get { return (currentDirPer == targetDirPer); }
    }

    /// <summary>
    /// Assigns a desired propeller direction on the x axis - immediately or with defined acceleration.
    /// </summary>
    public void SetPropellorDirX(float amount, bool immediate, float acc)
    {
        if (acc > 0)
        {
            dirTurnSpeed.x = acc;
        }

        targetDirPer.x = amount;
        if (immediate == true)
        {
            currentDirPer.x = amount;
        }
    }

    /// <summary>
    /// Assigns a desired propeller direction on the y axis - immediately or with defined acceleration.
    /// </summary>
    public void SetPropellorDirY(float amount, bool immediate, float acc)
    {
        if (acc > 0)
        {
            dirTurnSpeed.y = acc;
        }

        targetDirPer.y = amount;
        if (immediate == true)
        {
            currentDirPer.y = amount;
        }
    }

    void BalloonInflationUpdate()
    {
        if (skinnedMeshRenderer == null)
        {
            Debug.Log("Skinned Balloon Renderer Not Assigned");
            return;
        }
        
        if (currentInflationPer.x < targetInflationPer.x)
        {
            currentInflationPer.x += Time.deltaTime * inflationSpeed.x;
            if (currentInflationPer.x > targetInflationPer.x)
            {
                currentInflationPer.x = targetInflationPer.x;
            }
        }
        else if (currentInflationPer.x > targetInflationPer.x)
        {
            currentInflationPer.x -= Time.deltaTime * inflationSpeed.x;
            if (targetInflationPer.x > currentInflationPer.x)
            {
                currentInflationPer.x = targetInflationPer.x;
            }
        }

        if (currentInflationPer.y < targetInflationPer.y)
        {
            currentInflationPer.y += Time.deltaTime * inflationSpeed.y;
            if (currentInflationPer.y > targetInflationPer.y)
            {
                currentInflationPer.y = targetInflationPer.y;
            }
        }
        else if (currentInflationPer.y > targetInflationPer.y)
        {
            currentInflationPer.y -= Time.deltaTime * inflationSpeed.y;
            if (targetInflationPer.y > currentInflationPer.y)
            {
                currentInflationPer.y = targetInflationPer.y;
            }
        }

        // Shape 0 follows the left (x) value and shape 1 the right (y), inverted and scaled to
        // 0–100: inflation 0.25 gives weight 75, full inflation gives 0.
        skinnedMeshRenderer.SetBlendShapeWeight(0, (1.0f - currentInflationPer.x) * 100.0f);
        skinnedMeshRenderer.SetBlendShapeWeight(1, (1.0f - currentInflationPer.y) * 100.0f);
    }

    /// <summary>
    /// Assigns a desired inflation of the balloon on the left hand side - immediately or with defined acceleration.
    /// </summary>
    public void SetLeftBalloonInflation(float inflation, bool immediate, float acc)
    {
        if (acc > 0)
        {
            inflationSpeed.x = acc;
        }

        targetInflationPer.x = inflation;
        if (immediate == true)
        {
            currentInflationPer.x = inflation;
        }
    }

    /// <summary>
    /// Assigns a desired inflation of the balloon on the right hand side - immediately or with defined acceleration.
    /// </summary>
    public void SetRightBalloonInflation(float inflation, bool immediate, float acc)
    {
        if (acc > 0)
        {
            inflationSpeed.y = acc;
        }

        targetInflationPer.y = inflation;
        if (immediate == true)
        {
            currentInflationPer.y = inflation;
        }
    }

    /// <summary>
    /// If both the left and right balloons have reached the target inflation.
    /// </summary>
    public bool HasFinishedInflation
    {
        get { return (targetInflationPer == currentInflationPer); }
    }

    /// <summary>
    /// Rises and falls at the same weightLossSpeed, clamping onto the target like the propeller
    /// easing.
    /// </summary>
    void AdditionalWeightUpdate()
    {
        if (currentAdditionalWeight < targetAdditionalWeight)
        {
            currentAdditionalWeight += weightLossSpeed * Time.deltaTime;
            if (currentAdditionalWeight > targetAdditionalWeight)
            {
                currentAdditionalWeight = targetAdditionalWeight;
            }
        }

        if (targetAdditionalWeight < currentAdditionalWeight)
        {
            currentAdditionalWeight -= weightLossSpeed * Time.deltaTime;
            if (targetAdditionalWeight > currentAdditionalWeight)
            {
                currentAdditionalWeight = targetAdditionalWeight;
            }
        }
    }

    /// <summary>
    /// Assigns a desired additional weight - immediately or with defined acceleration.
    /// </summary>
    public void SetAdditionalWeight(float additionalWeight, bool immediate, float weightLossSpeed)
    {
        // The parameter shadows the field, hence this.weightLossSpeed; a value of zero or less
        // keeps the old rate.
        if (weightLossSpeed > 0)
        {
            this.weightLossSpeed = weightLossSpeed;
        }

        targetAdditionalWeight = additionalWeight;
        if (immediate == true)
        {
            currentAdditionalWeight = additionalWeight;
        }
    }

    /// <summary>
    /// If the desired weight drop has been reached.
    /// </summary>
    public bool HasFinishedWeightDrop
    {
        get { return (currentAdditionalWeight == targetAdditionalWeight); }
    }

    void GroundUpdate()
    {
        if (ground == null)
        {
            Debug.Log("ground is missing");
            return;
        }

        // Yaws the ground by currentSpeedPer × maxSpeed / propToSpeedConversion degrees per
        // second; with the defaults at full speed that is 1 × 50 / 200 = 0.25.
        ground.transform.eulerAngles = new Vector3(ground.transform.eulerAngles.x,
            (ground.transform.eulerAngles.y + (currentSpeedPer * maxSpeed / propToSpeedConversion) * Time.deltaTime),
            ground.transform.eulerAngles.z);

        // Height rises with average inflation and falls with extra weight, never below
        // initialGroundOffset: both balloons at 0.5 with defaults give 100 + 0.5 × 100 = 150, and
        // weight 20 brings it to 130.
        float inflationAvg = (currentInflationPer.x + currentInflationPer.y) / 2;
        float groundHeight = initialGroundOffset + (inflationAvg * maxGroundHeight);
        groundHeight -= currentAdditionalWeight;
        groundHeight = Mathf.Clamp(groundHeight, initialGroundOffset, Mathf.Infinity);

        // Sine motion to get it up and down over terrain 
        float sineMotion = maxAmbientMotionDegree * (Mathf.Sin(Time.time * maxAmbientMotionSpeed) + 1.0f);
        // The sine term runs from 0 to 2 × maxAmbientMotionDegree (0 to 1 with the default 0.5)
        // over a period of 2π / maxAmbientMotionSpeed seconds (about 12.6 with the default), so it
        // only adds height.
        float finalHeight = groundHeight + sineMotion;
        if (finalHeight < initialGroundOffset)
        {
            finalHeight = initialGroundOffset;
        }

        // The height is passed negated; AudioUpdate negates the ground's local Y again to read it
        // back.
        ground.SetYPosLocal(-finalHeight);
    }

    void EngineUpdate()
    {
        // A frequency of zero or less disables chugs. Otherwise, each engineChugFrequency seconds
        // a shake fires whose strength scales with current speed, e.g. 0.05 at half speed gives
        // 0.025. The timer is tested before it is incremented.
        if (engineChugFrequency > 0.0f)
        {
            if (engineTimer >= engineChugFrequency)
            {
                engineTimer = 0.0f;
                engineChug.shakeAmount = (maxShakeAmount * currentSpeedPer);
                // With an ExplorableRoomLogic present, the shake goes to its player camera and
                // this class leaves the camera alone; otherwise it is stored here and applied
                // below.
                if(explorableRoomLogic)
                {
                    explorableRoomLogic.playerCamera.ShakeCamera(engineChug);
                }
                else
                {                    
                    ShakeCamera(engineChug);
                }
            }

            engineTimer += Time.deltaTime;
        }

    if(!explorableRoomLogic)
        {
            // Recomputed from originalCamPos each frame, so the camera lands back exactly there
            // when shaking ends; camera is only assigned in Start when no ExplorableRoomLogic was
            // found, matching this branch.
            camera.transform.localPosition = originalCamPos + CameraShake();
        }
    }

    /// <summary>
    /// Change engine condition to a percentage value.
    /// </summary>
    public void SetEngineCondition(float newEngineCondition)
    {
        engineConditionPer = newEngineCondition;

        // Set shader parameter of all materials
        foreach(Material m in allMaterials)
        {
            m.SetFloat("_Heat", engineConditionPer);
        }
    }

    /// <summary>
    /// Change fuel type.
    /// </summary>
    public void SetFuelType(Fuel fuelChange)
    {
        // White remains the colour for any value outside the three enum cases.
        Color newFuelColour = Color.white;

        switch(fuelChange)
        {
            case Fuel.FogRock:
                newFuelColour = fogRockFuelColour;
                break;
            case Fuel.Aether:
                newFuelColour = aetherFuelColour;
                break;
            case Fuel.Coal:
                newFuelColour = coalFuelColour;
                break;
        }

        // Set shader parameter of all materials
        foreach (Material m in allMaterials)
        {
            m.SetColor("_FuelColor", newFuelColour);
        }
    }


    /// <summary>
    /// Shakes the copper petal in the X and Y axis.
    /// </summary>
    public void ShakeCamera(float shake, float shakeAmount, float decreaseFactor)
    {
        this.shake = shake;
        this.shakeAmount = shakeAmount;
        this.decreaseFactor = decreaseFactor;
    }

    /// <summary>
    /// Same as the three-argument overload, with values read from a CameraShakeDetails.
    /// </summary>
    public void ShakeCamera(CameraShakeDetails cameraShakeDetails)
    {
        shake = cameraShakeDetails.shake;
        shakeAmount = cameraShakeDetails.shakeAmount;
        decreaseFactor = cameraShakeDetails.decreaseFactor;
    }

    Vector3 CameraShake()
    {
        Vector3 camPos = new Vector3();

        // shake acts as remaining time: with shake 0.5 and decreaseFactor 1 the camera jitters for
        // about half a second, taking a new random offset up to shakeAmount each frame.
        if (shake > 0)
        {
            camPos = Random.insideUnitSphere * shakeAmount;
            shake -= Time.deltaTime * decreaseFactor;
           return camPos;
        }
        return new Vector3(0, 0, 0);
    }

    public void DoBarrelRoll()
    {
        if (stuntCopperPetal != null)
        {
            stuntCopperPetal.Play("BarrelRoll");
        }
    }

    public void DoWarpSpeed()
    {
        if (stuntCopperPetal != null)
        {
            stuntCopperPetal.Play("WarpSpeed");
        }
    }

    /// <summary>
    /// Unity also calls a method named Reset when the component is added or reset in the editor, so
    /// this runs then too.
    /// </summary>
    public void Reset()
    {
        if (stuntCopperPetal != null)
        {
            stuntCopperPetal.Play("StuntIdle");
        }
    }


    /// <summary>
    /// Runs once from Start. It registers the four movement groups, waits for any scene transition
    /// to end plus one more frame, and then waits for each group to appear in the audio manager's
    /// pool before muting it if the propeller is stopped.
    /// </summary>
    IEnumerator InitializeAudio()
    {
        movementSoundGroups.Add(propellerSoundGroup);
        movementSoundGroups.Add(engineSoundGroup);
        movementSoundGroups.Add(blusterSoundGroup);
        movementSoundGroups.Add(humSoundGroup);

        while (Transition.TransitionManager.IsTransitioning == true)
        {
            yield return 0;
        }

        yield return 0;

        foreach (string soundGroup in movementSoundGroups)
        {

            while (AR_AudioManager.Instance.ExistsInSoundEffectsPool(soundGroup) == false)
            {
                yield return 0;
            }

            AR_AudioManager.Instance.MuteSound(soundGroup, currentSpeedPer <= 0);
        }

        // Applies the curves once so sounds match the current speed, then lets AudioUpdate run.
        AudioSetPitchAndVolumeCurves();
        audioInitialized = true;
    }

    void AudioUpdate()
    {
        if (audioInitialized == false)
        {
            return;
        }

        if(ground != null)
        {
            // Turns ground height into the waves curve input: height 110 gives (110 − 10) / 100 =
            // 1, and height 60 gives 0.5.
            float groundPer = ((-(ground.transform.localPosition.y) - 10) / 100);
            if (wavesVolumeCurve != null)
            {
                AR_AudioManager.Instance.ChangeVolumeOfSound(wavesSoundGroup, wavesVolumeCurve.Evaluate(groundPer), 0);
            }
        }


        // speedChanging is last frame's result, so curves are applied once more on the frame after
        // speed reaches its target, leaving the final pitch and volume in place.
        if (speedChanging == true)
        {
            AudioSetPitchAndVolumeCurves();
        }

        // moving is still last frame's state here: when starting to move it is false, so the
        // groups are unmuted; when stopping it is true, so they are muted.
        if (moving != (currentSpeedPer > 0))
        {
            foreach (string soundGroup in movementSoundGroups)
            {
                AR_AudioManager.Instance.MuteSound(soundGroup, moving);
            }
        }

        speedChanging = currentSpeedPer != targetSpeedPer;
        moving = currentSpeedPer > 0;
    }

    /// <summary>
    /// Each curve maps the current speed fraction to a pitch or volume for its group.
    /// </summary>
    void AudioSetPitchAndVolumeCurves()
    {
        if (propPitchCurve != null)
        {
            AR_AudioManager.Instance.ChangePitchOfSound(propellerSoundGroup, propPitchCurve.Evaluate(currentSpeedPer));
        }

        if (enginePitchCurve != null)
        {
            AR_AudioManager.Instance.ChangePitchOfSound(engineSoundGroup, enginePitchCurve.Evaluate(currentSpeedPer));
        }

        if (engineVolumeCurve != null)
        {
            AR_AudioManager.Instance.ChangeVolumeOfSound(engineSoundGroup, engineVolumeCurve.Evaluate(currentSpeedPer), 0);
        }

        if (blusterVolumeCurve != null )
        {
            AR_AudioManager.Instance.ChangeVolumeOfSound(blusterSoundGroup, blusterVolumeCurve.Evaluate(currentSpeedPer), 0);
        }
    }

    void Start()
    {
        // Whether an ExplorableRoomLogic exists decides who owns camera shake for the life of this
        // component.
        explorableRoomLogic = FindObjectOfType<ExplorableRoomLogic>();
        if (!explorableRoomLogic)
        {
            camera = Camera.main;
            originalCamPos = camera.transform.localPosition;
        }

        // Get all renderers (including children)
        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        // Add all materials to the list
        foreach (Renderer renderer in renderers)
        {
            // Renderer.materials returns instances for this renderer, so later shader values
            // affect only this object's renderers.
            foreach (Material m in renderer.materials)
            {
                allMaterials.Add(m);
            }
        }

        StartCoroutine(InitializeAudio());
    }

    void Update()
    {
        // Speed, direction, inflation and weight are eased first so the fuel, engine, ground and
        // audio steps read this frame's values.
        PropellerSpeedUpdate();
        FuelSpeedUpdate();
        PropellerDirectionUpdate();
        BalloonInflationUpdate();
        AdditionalWeightUpdate();
        EngineUpdate();
        GroundUpdate();
        AudioUpdate();
    }
}
