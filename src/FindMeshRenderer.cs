/*
 * Logs each Renderer that is disabled on this GameObject or its active children whenever
 * ListMeshRenderers is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class FindMeshRenderer : MonoBehaviour {

	public List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
	
	public void ListMeshRenderers () 
	{
		Component[] children = gameObject.GetComponentsInChildren(typeof(Renderer));

		foreach(Renderer child in children)
		{
			if (child.enabled == false)
			Debug.Log(child);
		}
	}
}
