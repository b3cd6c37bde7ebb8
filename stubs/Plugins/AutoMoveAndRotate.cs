// Stands in for Unity Standard Assets' AutoMoveAndRotate: while enabled it moves and turns the object at fixed rates.
using UnityEngine;

public class AutoMoveAndRotate : MonoBehaviour
{
    public Vector3 moveUnitsPerSecond;
    public Vector3 rotateDegreesPerSecond;

    void Update()
    {
        float dt = Time.deltaTime;
        transform.Translate(moveUnitsPerSecond.x * dt, moveUnitsPerSecond.y * dt, moveUnitsPerSecond.z * dt);
        transform.Rotate(rotateDegreesPerSecond * dt);
    }
}
