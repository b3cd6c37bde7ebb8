/*
 * Shows a text bubble. EnableText hides the object whenever the label text is empty, whatever b
 * is; otherwise it follows b. UpdateText sets the label's text.
 */
using UnityEngine;

public class TextHelper : MonoBehaviour {
    
    public GameObject TextHelperObject;
    public UILabel Text;
    public UISprite Sprite;

    public void EnableText (bool b) {
        if (TextHelperObject) {
            if (Text.text.Length <= 0) {
                TextHelperObject.SetActive(false);
            }
            else {
                TextHelperObject.SetActive(b);
            }
        }
    }

    public void UpdateText(string s) {
        Text.text = s;
    }

    public void UpdateText (string s, Vector3 position) {
        Text.text = s;
    }
}
