/*
 * Moves a target GameObject to follow the mouse in world space, keeping the target's own z. A key
 * toggles following on and off. Awake and Update both go through UpdateTarget.
 */
using UnityEngine;

public class MapGameObjectToInput : MonoBehaviour
{
	
	#region Private Declarations
	
	[SerializeField]
	private GameObject target = null;
	
	private	Vector2 currInput;
	private Vector2 lastInput;
	private bool isRunning;
	
	#endregion Private Declarations
	
	#region Editor Properties
	
	[SerializeField]
	private bool runningByDefault = true;
	
	[SerializeField]
	private KeyCode toggleRunningKey = KeyCode.Space;
	
	#endregion Editor Properties
	
	#region Unity Methods
	
	void Awake() {		
		isRunning = runningByDefault;
		UpdateTarget();
	}
	
	void Update () {
		if (Input.GetKeyDown(toggleRunningKey)){
			isRunning = !isRunning;
		}
		
		UpdateTarget();
	}
	
	#endregion Unity Methods
	
	#region Private Methods
	
	void UpdateTarget() {
		if (!target){
			return;
		}
		
		currInput = Input.mousePosition;
		
		// Skips frames where the mouse has not moved. Paused frames still record the position, so
		// resuming waits for the next movement.
		if (currInput == lastInput){
			return;
		}
		
		if (isRunning){ 
			
			Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			pos.z = target.transform.position.z;
			target.transform.position = pos;	
		}
		
		lastInput = currInput;
	}
	
	#endregion Private Methods
}
