using UnityEngine;

public class ExplorableRoomCameraShifter : MonoBehaviour
{
    // Camera that creates a subtle effect of movement over time
    [SerializeField]
    TweenPosition shiftTween;

    ExplorableRoomCamera cameraController;
    Vector3 from;
    Vector3 to;
    float halfDiffY;
    Vector2 timeRange;

    // Use this for initialization
    void Awake()
    {
        from = shiftTween.from;
        to = shiftTween.to;
        // For from.y 0 and to.y 2 this is 1, so y is picked in 1..2.
        halfDiffY = (to.y - from.y) / 2;
        // Each cycle lasts between 66% and 100% of the inspector duration.
        timeRange = new Vector2(shiftTween.Duration * 0.66f, shiftTween.Duration);
        // from is copied out and then zeroed, so every cycle starts from the local origin.
        shiftTween.from = Vector3.zero;
    }

    private void Start()
    {
        RestartShiftTween();
    }

    // Update is called once per frame
    void Update()
    {
        if (!cameraController)              // Get a camera controller
        {
            if (Camera.main)
                cameraController = Camera.main.GetComponent<ExplorableRoomCamera>();
        }
        else
        {
            // The tween moves this object, and its local position is copied into the camera each
            // frame. The camera is looked up lazily because Camera.main may not exist yet.
            cameraController.ExtraPosOffset = transform.localPosition;
        }
    }

    public void RestartShiftTween()
    {
        // Set it up so y doesn't go lower than 0, and remains biased to 0
        // Otherwise the ocean could be shown
        shiftTween.Duration = Random.Range(timeRange.x, timeRange.y);
        shiftTween.to = new Vector3(Random.Range(from.x, to.x),
            Random.Range(halfDiffY, to.y),
            Random.Range(from.z, to.z));

        EventDelegate.Add(shiftTween.onFinished, RestartShiftTween);
        shiftTween.ResetToBeginning();
        shiftTween.PlayForward();
    }
}
