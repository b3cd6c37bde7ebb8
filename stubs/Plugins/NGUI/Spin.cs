// Stands in for NGUI's example script Spin (turns its object at a set rate), with this project's SetRotationsPerSecond.
using UnityEngine;

public class Spin : MonoBehaviour
{
    // Turns per second about each axis.
    public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);
    public bool ignoreTimeScale;

    public void SetRotationsPerSecond(Vector3 rotations)
    {
        rotationsPerSecond = rotations;
    }

    void Update()
    {
        float dt = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        transform.localRotation = transform.localRotation * Quaternion.Euler(rotationsPerSecond * (360f * dt));
    }
}
