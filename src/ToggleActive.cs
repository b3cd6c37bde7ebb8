/*
 * Flips the target's active state through NGUI on click, ignoring clicks when no target is set.
 */
using UnityEngine;

public class ToggleActive : MonoBehaviour
{
	public GameObject target;

	public bool state {
		get {
			return target.activeSelf;
		}
	}
    

    void Start()
    {
    }

	void OnClick () { if (target != null) NGUITools.SetActive(target, !state); }
    
}
