/*
 * At Start, sends each star's position and a (radius, intensity) pair to the material as _PointsN
 * and _PropertiesN, with the count in _Points_Length.
 */
using UnityEngine;


public class Starfield : MonoBehaviour
{
	
	public Vector2[] positions;
	public float[] radiuses;

	public float[] intensities;
	
	public Material material;
	
	void Start () {
		
		material.SetInt("_Points_Length", positions.Length);
			
		for (int i = 0; i < positions.Length; ++i){
			material.SetVector("_Points" + i.ToString(), positions[i]);	
		
			// radiuses and intensities need at least as many entries as positions.
			Vector2 properties = new Vector2(radiuses[i], intensities[i]);
			material.SetVector("_Properties" + i.ToString(), properties);
		}
	}
}
