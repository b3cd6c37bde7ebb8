/*
 * Spawns the spark prefab as a child at this object's position on a repeating random timer. Spark
 * reschedules itself with Invoke, first from the Start range and then from its own range.
 */
using System;
using UnityEngine;

public class CreateSparkEffect : MonoBehaviour
{
	public GameObject SparkEffect;

	private void Start()
	{
		float time = UnityEngine.Random.Range(3.3f, 1.3f);
		base.Invoke("Spark", time);
	}

	private void Spark()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(this.SparkEffect) as GameObject;
		// Parenting keeps the spark attached as this object moves, and the next line snaps it onto
		// this object.
		gameObject.transform.parent = base.gameObject.transform;
		gameObject.transform.position = base.gameObject.transform.position;
		float time = UnityEngine.Random.Range(8.3f, 3.3f);
		base.Invoke("Spark", time);
	}
}
