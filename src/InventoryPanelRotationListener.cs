/*
 * Plays a rotate sound as the object's z rotation changes, comparing whole degrees each frame.
 */
using UnityEngine;

public class InventoryPanelRotationListener : MonoBehaviour {

	private const int Threshold = 3;
	private int _currentRotationDegree;
	private int currentRotationDegree {
		set {
			// Plays and records the new angle only when it differs and either jumps by more than 3
			// degrees or lands on a multiple of 3. Example: from 10, a value of 11 is ignored and
			// 12 plays.
			if(_currentRotationDegree != value && ((Mathf.Abs(_currentRotationDegree - value) > Threshold) | (value % Threshold == 0)))
			{
				AR_AudioManager.Instance.PlayUIAudio("InventoryRotate");
				_currentRotationDegree = value;
			}
		}
	}
	// Use this for initialization
	void Start () {
		_currentRotationDegree = Mathf.FloorToInt(transform.localEulerAngles.z);
	}
	
	// Update is called once per frame
	void Update () 
	{
		currentRotationDegree = Mathf.FloorToInt(transform.localEulerAngles.z);
	}
}
