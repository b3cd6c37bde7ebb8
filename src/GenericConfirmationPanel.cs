/*
 * Reusable two-button dialog: Populate fills the title, body and optional captions from raw
 * strings or a message value, and stores the confirm and decline callbacks. Each button press runs
 * its callback, if there is one, then hides. ChangeButtonText is shared with the notification
 * panel and widens a button sprite to fit its label.
 */
using System;
using System.Linq;
using UnityEngine;

public class GenericConfirmationPanel : UIGamePanel
{
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UILabel descriptionLabel;
    
    [SerializeField] private UILabel confirmButtonLabel;
    [SerializeField] private UISprite confirmButtonSprite;
    
    [SerializeField] private UILabel declineButtonLabel;
    [SerializeField] private UISprite declineButtonSprite;

    private Action onConfirm;
    private Action onDecline;

    public void Populate(AetherlightMessage m, Action onConfirm = null, string declineButtonText = null, Action onDecline = null)
    {
        Populate(m.ToTitleText(), m.ToFormattedMessage(), m.ToConfirmationButtonText(), onConfirm, declineButtonText, onDecline);
    }

    public void Populate(string titleText, string descriptionText, string confirmButtonText = null, Action onConfirm = null, string declineButtonText = null, Action onDecline = null)
    {
        // The title is upper-cased, so a null titleText throws here when the label exists.
        if (titleLabel != null)
            titleLabel.text = titleText.ToUpper();

        if (descriptionLabel != null)
            descriptionLabel.text = descriptionText;

        // A null caption leaves that button's current text and width unchanged.
        if (confirmButtonText != null)
            ChangeButtonText(confirmButtonLabel, confirmButtonSprite, confirmButtonText);

        if (declineButtonText != null)
            ChangeButtonText(declineButtonLabel, declineButtonSprite, declineButtonText);

        this.onConfirm = onConfirm;
        this.onDecline = onDecline;
    }

    public static void ChangeButtonText(UILabel buttonLabel, UISprite buttonSprite, string text)
    {
        int labelWidth = 0;

        int numLines = 1;
        if (!string.IsNullOrEmpty(text))
        {
            // Each space becomes a line break, one word per line: "Try again later" gives 3 lines.
            numLines = text.Count(c => c == ' ') + 1;
            text = text.Replace(' ', '\n');
        }
                
        if (buttonLabel != null)
        {
            if (numLines > 1)
            {   
                buttonLabel.multiLine = true;
                buttonLabel.maxLineCount = numLines;
            }
            
            buttonLabel.text = text;
            // The label width is scaled by the transform's z scale before it sizes the sprite.
            labelWidth = (int)(buttonLabel.width * buttonLabel.transform.localScale.z);
        }

        if (buttonSprite != null)
        {
            // The sprite becomes its minWidth plus 20 plus the label width, or just minWidth plus
            // 20 with no label.
            buttonSprite.width = buttonSprite.minWidth + 20 + labelWidth;
        }
    }

    /// <summary>
    /// Sets both sprites to the wider of the two widths and does nothing if either is missing.
    /// </summary>
    private void RefreshButtonWidths()
    {
        if (confirmButtonSprite == null || declineButtonSprite == null)
        {
            return;
        }

        int labelWidth = Mathf.Max(confirmButtonSprite.width, declineButtonSprite.width);
        confirmButtonSprite.width = labelWidth;
        declineButtonSprite.width = labelWidth;
    }

    public void OnConfirmButtonPress()
    {
        if (onConfirm != null)
            onConfirm();
        
        Hide();
    }

    public void OnDeclineButtonPress()
    {
        if (onDecline != null)
            onDecline();
        
        Hide();
    }
}
