/*
 * Plays the "NICE!" result popup for a finished dye. ShowResult stores the two dye colours,
 * anchors the position tween at the current spot and activates the object. BuildResult then tints
 * the label gradient and particles, slides the popup 32 units right while spinning, and starts the
 * fade after 0.3 s.
 */
using System.Collections;
using UnityEngine;
using static VisualAvatar;

public class WardrobeResultantController : MonoBehaviour
{

    public GameObject ResultText;
    public Transform transformStartHat;
    public Transform transformStartMask;
    public Transform transformStartCostume;
    public UILabel resultText;
    public TweenAlpha alphaFade;
    public TweenPosition tweenPosition;
    public ParticleSystem particleSystem;
    public Spin spin;
    private Color32 ColorTop = new Color32(77, 117, 153, 255);
    private Color32 ColorBottom = new Color32(115, 166, 201, 255);



    public void Start()
    {
    }

    public void ShowResult(AttachmentSlot attachmentSlot, Color c1, Color c2)
    {
        // Replaces the blue pair set in the field initializers.
        ColorTop = c1;
        ColorBottom = c2;
        tweenPosition.from = transform.localPosition;
        // Activation must come before StartCoroutine, since Unity cannot start a coroutine on an
        // inactive object.
        gameObject.SetActive(true);
        StartCoroutine(BuildResult());

    }
    IEnumerator BuildResult()
    {
        Debug.Log("ShowingResult");
        Vector3 pos = tweenPosition.from;
        pos.x += 32;
        tweenPosition.to = pos;
        resultText.text = "NICE!";
        particleSystem.startColor = ColorTop;
        resultText.gradientTop = ColorTop;
        resultText.gradientBottom = ColorBottom;
        spin.enabled = true;
        // Resetting both tweens lets the same popup replay from its start state.
        alphaFade.ResetToBeginning();
        tweenPosition.ResetToBeginning();
        tweenPosition.PlayForward();
        particleSystem.Clear();
        particleSystem.Play();
        yield return new WaitForSeconds(0.3f);
        alphaFade.PlayForward();
    }
}
