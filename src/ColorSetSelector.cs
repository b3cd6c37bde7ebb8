/*
 * On Awake, caches every ColorPackage found on this object and its children.
 */
using UnityEngine;

public class ColorSetSelector : MonoBehaviour
{
    public ColorPackage[] colorPackages;
    void Awake()
    {
        colorPackages = GetComponentsInChildren<ColorPackage>();
    }
}
