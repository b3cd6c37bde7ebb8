using UnityEngine;

public class MenuSelector : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Goes through the static instance, which is only set after the controller's Start has run.
	/// </summary>
	void OnHover(){
		MenuSelectorController.instance.showOptions();
	}
}
