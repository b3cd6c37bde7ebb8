using UnityEngine;

/// <summary>
/// Holder of the crafting panel's recipe list; the panel only keeps a reference to it.
/// </summary>
public class UIUserItemListRenderer : MonoBehaviour
{
}
