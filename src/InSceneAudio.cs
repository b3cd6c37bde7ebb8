/*
 * Base for in-scene audio components. By default it reports no sound group names.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class InSceneAudio : MonoBehaviour {

	public virtual List<string> GetSoundGroupNames() {
		return new List<string>();
	}
}
