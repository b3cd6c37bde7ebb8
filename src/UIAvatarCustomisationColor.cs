/*
 * On click, broadcasts this object's UITexture tint under a name built from the chosen kind, such
 * as "Select Hair Color".
 */
using UnityEngine;

public class UIAvatarCustomisationColor : MonoBehaviour
{

    public enum Kind
    {
        Hair,
        Skin,
        Eye,
    }

    public Kind SelectKind;

    public Color color
    {
        get
        {
            return GetComponent<UITexture>().color;
        }
    }

    void OnClick()
    {
        Messenger<Color>.Broadcast("Select " + SelectKind.ToString() + " Color", color);

    }

}
