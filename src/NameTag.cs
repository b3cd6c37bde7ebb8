/*
 * Shows a name on the attached TextMesh and puts its object on the NameTag layer every frame.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class NameTag : MonoBehaviour {
	TextMesh text;

	int layer = -1;

	// Use this for initialization
	void Awake () {
		text = GetComponent<TextMesh>();
		layer = LayerMask.NameToLayer("NameTag");
	}
	
	void LateUpdate () {
		gameObject.layer = layer;
	}

	public void SetName(string name)
	{
		if( text ) {
			text.text = name;
		}
	}

	public void Toggle(bool show)
	{
		if( text ) {
			// Hides the tag by making the text fully transparent; the object stays active.
			text.color = (show ? Color.white : Color.clear);
		}
	}
}
