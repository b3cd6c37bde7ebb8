using UnityEngine;

public class MenuSelectorController : MonoBehaviour {
	public static MenuSelectorController instance;
	public GameObject Selector;
	public GameObject Options;

	// Use this for initialization
	void Start () {
		// The last instance to start wins. The field stays null until then.
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {

	}

	public void showOptions(){
		Selector.SetActive(false);
		Options.SetActive(true);
	}
}
