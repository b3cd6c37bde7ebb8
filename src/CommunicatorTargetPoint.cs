/*
 * Declares a component with no members, adding no behaviour of its own.
 */
using UnityEngine;
using Bundles;
using Json = System.Collections.Generic.Dictionary<string, object>;

public class CommunicatorTargetPoint : MonoBehaviour
{
}
