/*
 * At Awake, copies each vertex position into the mesh's tangents with w left at 0. At Start,
 * writes the mesh's local bounds size into the shared material's _Bounds.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SetVertToTan : MonoBehaviour {
	
	private Mesh thisMesh;
	private Renderer thisRenderer;
	
	void Awake () {
		// The shared mesh is edited directly, so every object using it gets these tangents.
		thisMesh = GetComponent<MeshFilter>().sharedMesh;
		thisRenderer = GetComponent<MeshRenderer>().renderer;
		
		Vector3[] vertices = thisMesh.vertices;
		Vector4[] tangents = new Vector4[vertices.Length];
		for (int i = 0; i < vertices.Length; ++i) {
			tangents[i] = vertices[i];
		}
		thisMesh.tangents = tangents;
	}
	
	void Start () {
		Bounds bounds = thisMesh.bounds;
		Vector4 size = new Vector4(bounds.size.x, bounds.size.y, bounds.size.z, 0);
		thisRenderer.sharedMaterial.SetVector("_Bounds", size);
	}
}
