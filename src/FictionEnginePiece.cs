using UnityEngine;

/// <summary>
/// One card of the fact or fiction engine: a statement that is either a fact or a fiction. The
/// player drops it on a rotor segment; the segment tells the card which kind it takes
/// (MachineState), and the card hangs from the segment's body until it is released again.
/// </summary>
public class FictionEnginePiece : MonoBehaviour
{
    public UILabel label;
    public UISprite sprite;

    /// <summary>
    /// Below this many units under the bottom edge of the view a loose card is fired back in.
    /// </summary>
    public float outOfBoundsMargin = 2f;

    private bool isFact;
    private bool segmentTakesFacts;
    private EstablishViewingFrustrum frustrum;
    private CameraShakeTwoDimensions cameraShake;
    private Rigidbody2D connectedBody;
    private FictionEngineMachineSegment segment;

    public string Value { get; private set; }

    /// <summary>
    /// The rotor segment the card hangs on; null while it is loose.
    /// </summary>
    public FictionEngineMachineSegment Segment { get { return segment; } }

    public bool IsLinked { get { return segment != null; } }

    /// <summary>
    /// True when the card hangs on a segment of its own kind.
    /// </summary>
    public bool IsCorrectlyAssigned { get { return IsLinked && segmentTakesFacts == isFact; } }

    public void SetValue(string text, bool isFact, int depth, EstablishViewingFrustrum frustrum)
    {
        Value = text;
        this.isFact = isFact;
        this.frustrum = frustrum;

        if (label == null) label = GetComponentInChildren<UILabel>();
        if (sprite == null) sprite = GetComponentInChildren<UISprite>();

        if (label != null)
        {
            label.text = text;
            label.depth = depth + 1;
        }
        if (sprite != null)
        {
            sprite.depth = depth;
        }
    }

    public void ProvideCameraShakeClass(CameraShakeTwoDimensions shake)
    {
        cameraShake = shake;
    }

    /// <summary>
    /// Told by the segment the card is linked to: true for the fact rotor, false for the fiction one.
    /// </summary>
    public void MachineState(bool takesFacts)
    {
        segmentTakesFacts = takesFacts;
    }

    public void SetSpringJoint(Rigidbody2D body)
    {
        connectedBody = body;
        if (body != null && segment == null)
        {
            segment = body.GetComponent<FictionEngineMachineSegment>();
        }
    }

    /// <summary>
    /// Hangs the card on the segment unless either already holds a link.
    /// </summary>
    public bool LinkTo(FictionEngineMachineSegment newSegment)
    {
        if (newSegment == null || IsLinked || newSegment.IsMachineIsAlreadyLinkedToObject())
        {
            return false;
        }

        segment = newSegment;
        newSegment.LinkObject(this);
        SetSpringJoint(newSegment.GetComponent<Rigidbody2D>());

        if (cameraShake)
        {
            cameraShake.Shake(1f);
        }
        AR_AudioManager.Instance.PlaySound("SND_UI_RA_FictionEngine-Attach", transform);
        return true;
    }

    /// <summary>
    /// Takes the card off its segment (the segment's light goes off) and fires it back in.
    /// </summary>
    public void Release()
    {
        if (segment != null)
        {
            segment.LinkObject(null);
        }
        segment = null;
        connectedBody = null;
        FireBack();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        LinkTo(other.GetComponentInParent<FictionEngineMachineSegment>());
    }

    private void Update()
    {
        if (connectedBody != null)
        {
            // The joint keeps the card at the segment it hangs from.
            transform.position = connectedBody.transform.position;
            return;
        }

        if (frustrum != null && frustrum.ConstructionPointBottom != null
            && transform.position.y < frustrum.ConstructionPointBottom.transform.position.y - outOfBoundsMargin)
        {
            FireBack();
        }
    }

    private void FireBack()
    {
        FictionEngineConstructor constructor = (FictionEngineConstructor)FindObjectOfType(typeof(FictionEngineConstructor));
        if (constructor != null)
        {
            constructor.FireObject(gameObject);
        }
    }
}
