/*
 * AnimationComplete tells the assigned crafting area to show its icon.
 */
using UnityEngine;

public class CraftingShowIconCallback : MonoBehaviour
{
    public CraftingArea area;

    public void AnimationComplete()
    {
        area.ShowIcon();
    }
}
