/*
 * MonoBehaviour holding one private SpringPanel field, initialised to null, with no methods.
 */
using UnityEngine;

public class ScrollViewMinder : MonoBehaviour
{
    private SpringPanel spring = null;
}
