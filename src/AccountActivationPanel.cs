/*
 * Panel that keeps an optional close callback from Populate, runs it on each Hide before the base
 * hide, and opens a help web page on link click.
 */
using System;

public class AccountActivationPanel : UIGamePanel
{
    private Action onClose;

    public void Populate(Action onClose = null)
    {
        this.onClose = onClose;
    }

    public override void Hide()
    {
        if (onClose != null)
            onClose();

        base.Hide();
    }

    public void OnLinkClicked()
    {
        UnityEngine.Application.OpenURL("https://www.game-site.example/player-safety-guide");
    }
}
