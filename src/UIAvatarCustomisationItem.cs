/*
 * On click, broadcasts this object's UIUserItem under "Select " plus the chosen kind, such as
 * "Select Face", for listeners.
 */
using UnityEngine;
using Item;

public class UIAvatarCustomisationItem : MonoBehaviour
{
    public enum Kind
    {
        Hair,
        Face,
    }

    public Kind SelectKind;

    public UIUserItem item
    {
        get
        {
            return GetComponent<UIUserItem>();
        }
    }

    void OnClick()
    {
        Messenger<UIUserItem>.Broadcast("Select " + SelectKind.ToString(), item);

    }
}
