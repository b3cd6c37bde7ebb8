using UnityEngine;

/// <summary>
/// One orb of aether flying to a target: it leaves along its start heading, speeds up from its
/// start speed to its cruising speed, turns towards the target at its angular speed and wobbles
/// sideways as it goes. It keeps circling a target it has reached until given a new one.
/// </summary>
public class AetherOutParticle : MonoBehaviour
{
	public float arriveDistance = 0.1f;

	private float currentSpeed;
	private float speed;
	private float angularSpeed;
	private float magnitude;
	private float frequency;
	private float age;
	private Vector3 direction = Vector3.up;
	private Vector3 target;

	/// <summary>True once the orb has come within arriveDistance of its current target.</summary>
	public bool Arrived { get; private set; }

	/// <summary>
	/// heading in degrees in the screen plane (0 = right, 90 = up); speeds in units per second;
	/// angularSpeed is how quickly the orb turns towards the target; magnitude and frequency
	/// shape the sideways wobble.
	/// </summary>
	public void Initialize(float initSpeed, float heading, float speed, float angularSpeed, float magnitude, float frequency)
	{
		currentSpeed = initSpeed;
		this.speed = speed;
		this.angularSpeed = angularSpeed;
		this.magnitude = magnitude;
		this.frequency = frequency;
		direction = Quaternion.Euler(0f, 0f, heading) * new Vector3(1f, 0f, 0f);
		age = 0f;
	}

	public void UpdateTarget(Vector3 target)
	{
		this.target = target;
		Arrived = false;
	}

	void Update()
	{
		float dt = Time.deltaTime;
		age += dt;

		Vector3 toTarget = target - transform.position;
		if (toTarget.magnitude <= arriveDistance)
		{
			Arrived = true;
		}

		direction = Vector3.Slerp(direction, toTarget.normalized, Mathf.Clamp01(angularSpeed * dt)).normalized;
		currentSpeed = Mathf.Lerp(currentSpeed, speed, Mathf.Clamp01(dt));

		Vector3 side = Vector3.Cross(direction, Vector3.forward);
		float wobble = Mathf.Sin(age * frequency) * magnitude;
		transform.position += (direction * currentSpeed + side * wobble) * dt;
	}
}
