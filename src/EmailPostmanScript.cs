/*
 * Writes a console message when the object's collider receives a mouse press.
 */
using UnityEngine;

public class EmailPostmanScript : MonoBehaviour {

	void OnMouseDown () {
	Debug.Log("MouseDown - send email");
	
	}
}
