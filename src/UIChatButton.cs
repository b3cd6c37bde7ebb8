/*
 * Toggles chat: clicking opens the panel through TryOpenChat, or hides the panel it holds.
 */
using UnityEngine;

public class UIChatButton : MonoBehaviour {
    private UIChatPanel chatPanel = null;

    void OnClick()
    {
        if (chatPanel != null)
        {
            chatPanel.Hide();
        }
        else
        {
            chatPanel = UIChatPanel.TryOpenChat(false);
        }
    }
}
