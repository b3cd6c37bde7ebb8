/*
 * Forwards a click to the controller and focuses the view named by type.
 */
using UnityEngine;

public class ScrollviewControlButton : MonoBehaviour
{
    public string type;
    public ScrollviewControl controller;

    public void OnClick()
    {
        controller.FocusScrollView(type);
    }
}
