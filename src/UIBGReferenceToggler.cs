/*
 * In edit and play mode, cycles a reference background texture with the keypad keys and resizes
 * the UITexture to keep the texture's aspect ratio. Update picks the first texture when none is
 * active, then steps forward or back with wraparound. It reapplies the texture only when the
 * active one differs from the previous frame's.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class UIBGReferenceToggler : MonoBehaviour {

	[SerializeField]
	KeyCode cycleForwardKey = KeyCode.KeypadPlus;

	[SerializeField]
	KeyCode cycleBackKey = KeyCode.KeypadMinus;

	[SerializeField]
	Texture2D activeBG;

	[SerializeField]
	Texture2D[] cyclableBGs;

	[SerializeField]
	UITexture backgroundUITexture;

	#region Private Variables

	Texture2D prevBG;

	#endregion Private Variables

	void Update() {

		//Check for cycling input in editor
		if (cyclableBGs != null && cyclableBGs.Length > 0) {
			bool cyclingForward = Input.GetKeyDown(cycleForwardKey);
			bool cylcingBack = false;
			if(!cyclingForward){
				cylcingBack = Input.GetKeyDown(cycleBackKey);
			}

			if (activeBG == null) {
				activeBG = cyclableBGs [0];
			} else if (cyclingForward) {
				activeBG = GetNextBG (activeBG);
			} else if (cylcingBack) {
				activeBG = GetPrevBG (activeBG);
			}
		}


		//Check for changed active ref
		if (prevBG != activeBG) {
			UpdateActiveTexture ();
		}

		//Update
		prevBG = activeBG;
	}

	int GetIndexOfActiveReference(){
		if (activeBG == null) {
			return -1;
		}

		return Array.IndexOf (cyclableBGs, activeBG);
	}

	Texture2D GetNextBG(Texture2D bg){
		if (bg == null) {
			return null;
		}

		int index = Array.IndexOf (cyclableBGs, bg);
		index++;

		// Wraps past the end to the first texture; a texture absent from the array (index -1)
		// becomes index 0.
		if (index >= cyclableBGs.Length) {
			index = 0;
		}
		
		return cyclableBGs[index];
	}

	Texture2D GetPrevBG(Texture2D bg){
		if (bg == null) {
			return null;
		}

		int index = Array.IndexOf (cyclableBGs, bg);
		index--;

		if (index < 0) {
			index = cyclableBGs.Length - 1;
		}
		
		return cyclableBGs[index];
	}

	void UpdateActiveTexture(){
		if (!backgroundUITexture) {
			return;
		}

		backgroundUITexture.mainTexture = activeBG;
		// Width follows height times the aspect ratio. Example: 1920x1080 at height 540 gives 960.
		float ratio = (float)activeBG.width / (float)activeBG.height;
		backgroundUITexture.width = (int)(backgroundUITexture.height * ratio);
		backgroundUITexture.SetDirty ();
	}
}
