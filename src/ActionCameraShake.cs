// - Description
// ActionCamerShake shakes the camera temporarily
// http://forum.unity3d.com/threads/248018-Setting-up-a-Space-Invaders-like-game-camera-shake?p=1599690#post1599690
// - Usage
// There are two ways of using ActionCameraShake
// 1. Use on camera, attached as cutscene effect, where you want the camera to shake for the specified time. This action can be used for example with TimelineTriggers.
// 2. Use on any game object, attached as action sequence, where you want the player camera to shake for the specified time.

using UnityEngine;
using System.Collections.Generic;
using InteractionSystem.Actions;
using System.Collections;

// Name for the action camera shake is left as "Shake" for backwards compatibility

[CinemaDirector.CutsceneItem("Camera", "Shake", CinemaDirector.CutsceneItemGenre.GlobalGenericAction)] 

public class ActionCameraShake : Action 
{
	public Camera camera;
	private Vector3 originalPos;	
	public float shake = 0.5f;
    public float shakeAmount = 0.7f;
	public float decreaseFactor = 1f;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		// Without a camera, the three values go to the player camera and no coroutine runs here.
		if (camera == null)
        {
            //no camera defined, fallback to the player camera
            ExplorableRoomLogic.instance.playerCamera.ShakeCamera(shake, shakeAmount, decreaseFactor);
        }
        else
        {
            // Captured before shaking so the camera returns to this position when the shake ends.
            originalPos = camera.transform.localPosition;
            StartCoroutine(Shake());
        }
	}
	
	IEnumerator Shake()
	{
		// A local copy of shake counts down to 0. With shake 0.5 and decreaseFactor 1 the shake
		// lasts about half a second, and a later run on this instance shakes for the same time
		// again.
		float remaining = shake;
		while (remaining > 0)
		{
			camera.transform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
			remaining -= Time.deltaTime * decreaseFactor;

			yield return null;
		}
		
		camera.transform.localPosition = originalPos;
	}
}
