// Stands in for HighlightingSystem's HighlightableObject: the highlight is on while the component is enabled; nothing is drawn.
using UnityEngine;

public class HighlightableObject : MonoBehaviour
{
}
