/*
 * Moves twenty points across the XZ plane each frame and writes each point's position and stored
 * velocity into numbered material properties for a shader. Start seeds the points with random
 * positions and velocities. Update then bounces the points off a fixed rectangle and pushes the
 * results to the material. The step size and direction come from the component's shared _velocityX
 * and _velocityZ, so a bounce by any point reverses the motion of every point processed after it.
 */
using System;
using UnityEngine;

public class BouncingPoint : MonoBehaviour {
	
	public float _velocityX = 0.1f;
	public float _velocityZ = 0.1f;
	public float _radius= 0.3f;
	
	public float _intensity = 1.0f;

	public Material material;

	
	private float _minX = -0.8f;
	private float _maxX = 0.8f;
	
	private float _minZ = -1.0f;
	private float _maxZ = 1;
	
	private int dirX = 1;
	private int dirZ = 1;

	/// <summary>
	/// Fixed at twenty entries, so Update writes the pairs _Points0/_Properties0 through
	/// _Points19/_Properties19.
	/// </summary>
	private Point[] points = new Point[20];
	
	private Vector2[] positions;
	private Vector2[] properties;
	
	void Start () {
		
		material.SetInt("_Points_Length", 1);
		positions = new Vector2[1];
		properties = new Vector2[1];
		
		for (int i = 0; i < points.Length; ++i){
			points[i] = new Point(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		for (int i = 0; i < points.Length; ++i)
		{
			Point p = points[i];
			// The edge test uses half of width. The velocity sign check flips only while moving
			// outward, so a point still past an edge does not flip again.
			if (p.x - (p.width / 2.0f) < _minX && _velocityX < 0)
			{
				dirX = -dirX;
				_velocityX = -_velocityX;
			}
			if (p.x + (p.width / 2.0f) > _maxX && _velocityX > 0 )
			{
				dirX = -dirX;
				_velocityX = -_velocityX;
			}
			if (p.z - (p.width / 2.0f) < _minZ && _velocityZ < 0)
			{
				dirZ = -dirZ;
				_velocityZ = -_velocityZ;
			}
			if (p.z  + (p.width / 2.0f) > _maxZ && _velocityZ > 0)
			{
				dirZ = -dirZ;
				_velocityZ = -_velocityZ;
			}
			
			p.x +=  _velocityX;
			p.z +=  _velocityZ;
			material.SetVector("_Points" + i, p.ToPosition());
			material.SetVector("_Properties" + i, p.ToVelocity());
		}
	
    }
}

// Helper class
public class Point {
	
	public float x;
	public float z;
	
	public float width;
	public float velocityX;
	public float velocityZ;
	
	public Point(float x, float z, float velX, float velZ){
		this.x = x;
		this.z = z;
		velocityX = velX;
		velocityZ = velZ;
		width = 10.0f;
	}
	public Vector2 ToPosition(){
		return new Vector2(x, z);
	}
	/// <summary>
	/// Returns the velocity given at construction, while Update moves points with the component's
	/// shared velocity instead.
	/// </summary>
	public Vector2 ToVelocity(){
		return new Vector2(velocityX, velocityZ);
	}
	private void Update(){
		
	}
}
