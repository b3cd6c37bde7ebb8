/*
 * Writes the renderer's world-space bounds size into the shared material's _Bounds vector (w is 0)
 * on Awake, in the editor too, or from the Setup context menu entry.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetBounds : MonoBehaviour {
	
	private Mesh thisMesh;
	private Renderer thisRenderer;
	
	
	void Awake () {
		Setup();
	}
	
	[ContextMenu ("Setup")]
	void Setup(){
		thisRenderer = GetComponent<Renderer>();
		Bounds bounds = thisRenderer.bounds;
		Vector4 size = new Vector4(bounds.size.x, bounds.size.y, bounds.size.z, 0);
		thisRenderer.sharedMaterial.SetVector("_Bounds", size);
	}
}
