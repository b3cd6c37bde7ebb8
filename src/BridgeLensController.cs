/*
 * Turns a lens object in fixed steps about its local z axis and plays a sound for each turn after
 * a delay. Awake points a shared TweenRotation at the target and seeds its end value with the
 * target's starting angles. Start preloads both turn sounds. RotateLeft and RotateRight then chain
 * each new tween from the previous end angle. The step counter keeps the lens within
 * maxStepsEitherSide turns of the start, so the default of 1 gives three positions: -1, 0 and +1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BridgeLensController : MonoBehaviour
{
	[SerializeField]
	private TweenRotation rotateTween;
	
	[SerializeField]
	private Transform target;

    [SerializeField]
    private Transform lensTransform;
	
	/// <summary>
	/// Net number of turns from the start, negative for left, held between -maxStepsEitherSide and
	/// maxStepsEitherSide.
	/// </summary>
	private int step;

	[SerializeField]
	private float rotationAmount=30.0f;


	[SerializeField]
	private float rotationDelay = 1.5f;
	
	[SerializeField]
	private int maxStepsEitherSide=1;
    [SerializeField]
    private string lensMoveLeftSoundName = "SND_Scene_RA_Lens";

    [SerializeField]
    private string lensMoveRightSoundName = "SND_Scene_RA_Lens-Alt";
	
	void Awake()
	{
        rotateTween.targetType = UITweener.TargetType.LocalRotationTargetType;
        rotateTween.target = target.gameObject;
        // Seeding the end value with the current angles lets the first turn in either direction
        // start from where the target already is.
        rotateTween.to = target.localEulerAngles;
        rotateTween.enabled = false;
	}

    void Start()
    {
        AR_AudioManager.Instance.AddListToSoundEffectsPool(new List<string>() { lensMoveLeftSoundName, lensMoveRightSoundName }, Requests.RequestType.SoundEffectBundleDefault);
    }
	
	/// <summary>
	/// Each step targets the last target z plus or minus rotationAmount. With the defaults and a start
	/// of 0, a left turn targets -30 and a second left is refused because step is already -1.
	/// </summary>
	public void RotateLeft()
	{
		Vector3 startRotation = rotateTween.to;
		if(step<=-maxStepsEitherSide)
			return;	
		
		step--;
		
		rotateTween.from = startRotation;
		var z = startRotation.z - rotationAmount;
		startRotation.z = z;
		rotateTween.to = startRotation;
		
		StartCoroutine(PlayCoroutine(lensMoveLeftSoundName, rotationDelay));
	}
	
	/// <summary>
	/// Mirror of RotateLeft: adds rotationAmount to the last target z and refuses once step reaches
	/// maxStepsEitherSide.
	/// </summary>
	public void RotateRight()
	{
			Vector3 startRotation = rotateTween.to;
		if(step>=maxStepsEitherSide)
			return;
		
		step++;
		
		rotateTween.from = startRotation;
		
		
		var z = startRotation.z + rotationAmount;
		startRotation.z = z;
		
		rotateTween.to = startRotation;
		StartCoroutine(PlayCoroutine(lensMoveRightSoundName, rotationDelay));
	}
	
	/// <summary>
	/// The tween's from and to are set before this coroutine starts, so two presses inside
	/// rotationDelay both restart the tween with the latest values; a delay of zero or less plays
	/// at once.
	/// </summary>
	private IEnumerator PlayCoroutine(string sound, float delay)
	{
		if(delay>0.0f)
		{
			yield return new WaitForSeconds(delay);
		}

        AR_AudioManager.Instance.PlaySound(sound, lensTransform, 1f, 0f);
        rotateTween.ResetToBeginning();
        rotateTween.PlayForward();
	}
	
}
