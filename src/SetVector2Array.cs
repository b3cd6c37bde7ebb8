/*
 * When UpdatePoints is called, passes a Vector2 array to a material as name_Length plus one vector
 * per element named name0, name1 and so on.
 */
using UnityEngine;


public class SetVector2Array : MonoBehaviour
{
	public Material material;
	public string name;
	public Vector2[] array;

	public void UpdatePoints ()
	{
		material.SetInt(name + "_Length", array.Length);
		for (int i = 0; i < array.Length; ++i){
			material.SetVector(name + i.ToString(), array[i]);	
		}
	}
}
