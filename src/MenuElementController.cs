/*
 * Slides four menu elements in and out together with position tweens, and records in elementsOut
 * whether they are out. instance stays null until some instance's Start runs.
 */
using UnityEngine;


public class MenuElementController : MonoBehaviour
{
	public static MenuElementController instance;
	void Start() {
		instance = this;
	}

	public TweenPosition comparisionEngineTween, decodeTween, resistanceTrainingTween,missionsTween;
	
	void Update () {
	
	}

	public bool elementsOut;
	public void ToggleStrip()
	{
		elementsOut = !elementsOut;
		 comparisionEngineTween.Toggle();
		decodeTween.Toggle();
		resistanceTrainingTween.Toggle();
		missionsTween.Toggle();
	}
	/// <summary>
	/// Flips elementsOut but always plays all four tweens forward, whatever the flag was.
	/// </summary>
	public void PlayStrip()
	{
		elementsOut=!elementsOut;
		comparisionEngineTween.PlayForward();
		decodeTween.PlayForward();
		resistanceTrainingTween.PlayForward();
		missionsTween.PlayForward();
	}
	/// <summary>
	/// Toggles only when the flag says the elements are out; OpenStrip does the reverse.
	/// </summary>
	public void CloseStrip()
	{
		if(elementsOut)
		ToggleStrip();
	}
	public void OpenStrip()
	{
		if(!elementsOut)
		ToggleStrip();
	}
	
	
	/// <summary>
	/// Resets the four tweens without changing elementsOut.
	/// </summary>
	public void ResetStrip()
	{
		comparisionEngineTween.ResetToBeginning();
		decodeTween.ResetToBeginning();
		resistanceTrainingTween.ResetToBeginning();
		missionsTween.ResetToBeginning();
		
		
	}
}
