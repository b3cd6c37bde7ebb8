/*
 * Single-button notice built like the confirmation dialog: Populate sets the title, body and
 * caption and stores a close callback. The button runs that callback, then hides unless
 * hideOnClose is false.
 */
using System;
using UnityEngine;

public class GenericNotificationPanel : UIGamePanel
{
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UILabel descriptionLabel;
    
    [SerializeField] private UILabel buttonLabel;
    [SerializeField] private UISprite buttonSprite;

    private Action onClose;
    private bool hideOnClose;

    public void Populate(AetherlightMessage m, Action onClose = null)
    {
        // The message-based overload always hides on close.
        Populate(m.ToTitleText(), m.ToFormattedMessage(), m.ToConfirmationButtonText(), onClose, true);
    }

    public void Populate(string titleText, string descriptionText, string buttonText = null, Action onClose = null, bool hideOnClose = true)
    {
        if (titleLabel != null)
            titleLabel.text = titleText.ToUpper();

        if (descriptionLabel != null)
            descriptionLabel.text = descriptionText;

        // Unlike the confirmation dialog, a null caption is still passed on, so the label text is
        // set to null.
        GenericConfirmationPanel.ChangeButtonText(buttonLabel, buttonSprite, buttonText);

        this.onClose = onClose;
        this.hideOnClose = hideOnClose;
    }
        
    public void OnButtonPress()
    {
        if (onClose != null)
            onClose();
        
        if (hideOnClose)
            Hide();
    }
}
