/*
 * Label that follows the mouse. Start stores this object in the static instance field and gets its
 * LockToMousePosition component. PassDataAndBegin, which needs Start to have run, enables that
 * component and sets the label text.
 */
using UnityEngine;

public class SelectedObjectInstanceHandler : MonoBehaviour
{
    private LockToMousePosition lockToMousePosition;
    public UILabel label;

    static public SelectedObjectInstanceHandler instance;

    void Start()
    {
        instance = this;
        lockToMousePosition = GetComponent<LockToMousePosition>();
    }

    public void PassDataAndBegin(string s)
    {
        lockToMousePosition.enabled = true;
        label.text = s;
    }

    private void OnDragEnd()
    {
        Debug.Log("bag it up");
    }

    private void Update()
    {

    }
}
