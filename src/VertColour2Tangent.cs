/*
 * From a context menu entry, copies each vertex's 32-bit colour into the shared mesh's tangents as
 * raw 0–255 values, so red 255 becomes x 255. This needs one colour per vertex.
 */
using UnityEngine;


public class VertColour2Tangent : MonoBehaviour {
	[ContextMenu("VertexColour2Tangent")]
	void VertexColour2Tangent(){
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		Vector4[] tangents = new Vector4[mesh.vertices.Length];
		Color32[] colours = mesh.colors32;
		
		for (int i = 0; i < mesh.vertices.Length; ++i){
			tangents[i].x = colours[i].r;
			tangents[i].y = colours[i].g;
			tangents[i].z = colours[i].b;
			tangents[i].w = colours[i].a;
		}
		
		mesh.tangents = tangents;
	}
}
