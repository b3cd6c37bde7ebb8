/*
 * Holds the last value passed to FPSChanged, starting at 15.
 */
using UnityEngine;

public class FPSStorage : MonoBehaviour
{
	float fps = 15f;
	
	public float GetCurrentFPS()
	{
		return fps;
	}

	public void FPSChanged( float fps )
	{
		this.fps = fps;
	}
}
