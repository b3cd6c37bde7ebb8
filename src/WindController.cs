/*
 * Packs three gust spheres and the global wind settings into one matrix and sets it as _Wind every
 * frame, in the editor too. The matrix goes to the shared materials of this object and its
 * children, and that material list is collected once at Awake.
 */
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
public class WindController : MonoBehaviour
{
	public Vector3 gustLocationA;
	public float gustRadiusA;
	
	public Vector3 gustLocationB;
	public float gustRadiusB;
	
	public Vector3 gustLocationC;
	public float gustRadiusC;
	
	public float windAmount;
	public float windSpeed;
	public float windFrequency;
	
	private Matrix4x4 windMatrix;
	private Material material;
	private List<Material> materials = new List<Material>();
	
	
	// Use this for initialization
	void Awake ()
	{
		FindChild();
	}
	
	void FindChild(){
		Renderer[] mats = GetComponentsInChildren<Renderer>();	
		for (int i = 0; i < mats.Length; ++i){
			if (mats[i] != null){
				materials.Add(mats[i].sharedMaterial);
			}	
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Rows 0 to 2 each hold a gust centre in xyz and its radius in w.
		windMatrix.SetRow(0, new Vector4(gustLocationA.x, gustLocationA.y, gustLocationA.z, gustRadiusA));
		windMatrix.SetRow(1, new Vector4(gustLocationB.x, gustLocationB.y, gustLocationB.z, gustRadiusB));
		windMatrix.SetRow(2, new Vector4(gustLocationC.x, gustLocationC.y, gustLocationC.z, gustRadiusC));
		// Row 3 holds amount times 0.1, speed times 10 and frequency times 0.1, with w 0; for
		// example, windSpeed 0.5 is sent as 5.
		windMatrix.SetRow(3, new Vector4(windAmount * 0.1f, windSpeed * 10, windFrequency * 0.1f));
		
		for (int i = 0; i < materials.Count; ++i){
			materials[i].SetMatrix("_Wind", windMatrix);
		}
	}
}
