using UnityEngine;

/// <summary>
/// Drives a crane claw prop; the crane claw actions are given it through their driver field.
/// </summary>
public class CraneClawDriver : MonoBehaviour
{
}
