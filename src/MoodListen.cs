/*
 * Matches the MoodHandler signature and pushes a mood color and fog level into the _AmbientColor
 * and _Fog_Level properties of each listed material.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class MoodListen : MonoBehaviour
{
	public Material[] materials;

	private void onMoodChange(Color currentColor, float fogAmt)
	{
		Material[] array = this.materials;
		for (int i = 0; i < array.Length; i++)
		{
			Material material = array[i];
			material.SetColor("_AmbientColor", currentColor);
			material.SetFloat("_Fog_Level", fogAmt);
		}
	}
}
