/*
 * Converts traveller positions and angles into shader properties numbered from 1 (_Pos1, _Rot1,
 * _Pos2 and so on) on this renderer's material instance. transformedPoints grows to match the
 * longest list seen and is reused between calls.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer))]
public class StreamMeshController : MonoBehaviour
{
	private Material streamMaterial;
	private List<StreamMeshPoint> transformedPoints;
	
	private class StreamMeshPoint
	{
		public Vector4 Pos;
		public float Rot;
	}
	
	void Awake()
	{
		streamMaterial = renderer.material;
		transformedPoints = new List<StreamMeshPoint>();
	}
	
	public void UpdateMesh(List<StreamTraveller> points)
	{
		if (!streamMaterial || points == null){
			return;
		}
		
		float aspect = (float)Screen.width / Screen.height;
		
		for (int i = 0; i < points.Count; ++i)
		{
			while (transformedPoints.Count <= i)
			{
				transformedPoints.Add(new StreamMeshPoint());
			}
			
			Vector2 pos = points[i].Pos;
			// x is divided by half of 720 times the aspect, and y by 360. On a 16:9 screen, x 640
			// becomes 1 and y 180 becomes 0.5.
			pos.x /= 720.0f * aspect / 2.0f;
			pos.y /= 360.0f;
			
			
			// Converts degrees to radians with the sign flipped.
			float rot = points[i].Rot * -Mathf.Deg2Rad;

			transformedPoints[i].Pos = new Vector4(pos.x, 0, pos.y, 0);
			transformedPoints[i].Rot = rot;
			
			streamMaterial.SetVector("_Pos" + (i + 1).ToString(), transformedPoints[i].Pos);
			streamMaterial.SetFloat("_Rot" + (i + 1).ToString(), transformedPoints[i].Rot);
			
		}	
	}
}
public class StreamTraveller
{
	public Vector2 Pos;
	public float Rot;
}
