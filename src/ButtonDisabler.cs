/*
 * Disables the sibling UIButton as soon as the object awakes.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonDisabler : MonoBehaviour {
    void Awake()
    {
        GetComponent<UIButton>().isEnabled = false;
    }
}
