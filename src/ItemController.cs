/*
 * DragDropItem whose release only logs, replacing the base release handling.
 */
using UnityEngine;

public class ItemController : DragDropItem
{

	public ItemController () {}

	void Update ()
	{

	}

	protected override void OnDragDropRelease (GameObject surface)
	{
		Debug.Log("H=Button rel");
	}
}
