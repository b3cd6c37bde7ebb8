/*
 * Renames its GameObject to myName when it starts.
 */
using UnityEngine;

public class RenameScript : MonoBehaviour {

	public string myName;

	void Start () {

		gameObject.name = myName;
		
	}
}
