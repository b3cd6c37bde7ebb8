/*
 * A component whose gizmo callback is empty, so it draws nothing.
 */
using UnityEngine;

public class NPCBindPointVisual : MonoBehaviour
{
	
	void OnDrawGizmos()
	{
	}
}
