/*
 * Panel for acting on another player. ClickEvent records the selected user's names and remote
 * player. The dialog methods switch the animator between the Main, Mute and Report states. Mute
 * and report requests go to the server as SmartFox extension requests. Each request adds
 * OnGetMuteResponse as a listener, and the matching reply removes it. A notification then shows
 * the outcome and hides the panel. Mute state is read from the local user's "mute" variable,
 * checked against selectedPlayerUserName, so ClickEvent must run before any mute or report action.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

public class UIPlayerInfoPanel : UIGamePanel
{
    public Animator infoPanelStateController;
    public string selectedPlayerUserName = string.Empty;
    public string selectedPlayerIngameName = string.Empty;
    public RemotePlayer remotePlayer;
    public string stringReportText = string.Empty;
    public string stringReportReason = string.Empty;
    public UIPopupList popupListReasonForReport;
    public UILabel reportTextCharactherCountLabel;
    public UIInput reportText;
    public UILabel notificationTitleLabel;
    public UILabel notifcationDescriptionText;
    public UILabel muteDialogPlayerName;
    public UILabel reportDialogPlayerName;
    public UISprite MuteButtonIcon;
    public UISprite PanelBacking;
    public Transform notificationEventTransform;
    public TweenAlpha alphaBackground;
    public TweenAlpha alphaInner;
    public TweenAlpha alphaTitle;
    public TweenAlpha alphaDescription;
    public TweenAlpha alphaUnderline;
    public Transform buttonSetTransformPosition;

    public List<PlayerInfoButtonController> Buttonset = new List<PlayerInfoButtonController>();

    void Start()
    {
        // The list is rebuilt from the children of buttonSetTransformPosition, replacing whatever
        // the inspector held.
        Buttonset = new List<PlayerInfoButtonController>();
        PlayerInfoButtonController[] children = buttonSetTransformPosition.GetComponentsInChildren<PlayerInfoButtonController>();
        foreach (PlayerInfoButtonController child in children)
        {
            Buttonset.Add(child);
        }
        BuildOutButtonSet();
    }

    void BuildOutButtonSet()
    {
        int buttonCount = Buttonset.Count;
        int fullLength = Buttonset.Count / 2;
        float zRotation = 1.0f / buttonCount;

        bool evenNumber = true;
        if (buttonCount % 2 != 0)
        {
            evenNumber = false;
        }

        // Buttons are set up in pairs with opposite spin rates. With an odd count, button 0 first
        // gets a rate of 0. With 4 buttons the step is 0.25, giving ±0.3 to buttons 0 and 1 and
        // ±0.8 to buttons 2 and 3. With 3 buttons the step is 1/3: button 0 gets 0, and buttons 1
        // and 2 get about ±0.633.
        for (int i = 0; i < buttonCount;)
        {
            float yAxisDisplace = 0.0f;
            if (!evenNumber && i == 0)
            {
                Buttonset[i].Setup(yAxisDisplace);
                i++;
            }
            else
            {
                yAxisDisplace = (i * zRotation) + 0.3f;
                Buttonset[i].Setup(yAxisDisplace);
                Buttonset[i + 1].Setup(-yAxisDisplace);
                i += 2;
            }
        }
    }

    public void ClickEvent(User selectedUser, RemotePlayer p)
    {
        remotePlayer = p;
        string displayableCharacterName = GetDisplayableCharacterName(selectedUser);
        Debug.Log("Name recorded as " + selectedUser.Name + " ||   " + displayableCharacterName);
        selectedPlayerUserName = selectedUser.Name;
        selectedPlayerIngameName = displayableCharacterName;
        UpdateMuteButtonSprite();
    }

    void UpdateMuteButtonSprite()
    {
        // A muted player shows the MuteOff sprite, and an unmuted one shows MuteOn.
        MuteButtonIcon.spriteName = !GetMuteStatus() ? "UI_HUD_ButtonIcon_MuteOn" : "UI_HUD_ButtonIcon_MuteOff";
    }

    public static string GetDisplayableCharacterName(User user)
    {
        // The name falls back to "Player" when the user is null, has no charName variable, or has
        // an empty one.
        if (user == null || !user.ContainsVariable("charName"))
        {
            return "Player";
        }

        string charName = user.GetVariable("charName").GetStringValue();
        if (string.IsNullOrEmpty(charName))
        {
            return "Player";
        }

        return charName;
    }

    bool GetMuteStatus()
    {
        LocalPlayer player = ExplorableRoomLogic.instance.localPlayer;
        if (player.user.ContainsVariable("mute"))
        {
            // The test is a substring check of the selected user name against the local user's
            // mute variable string.
            return player.user.GetVariable("mute").GetStringValue().Contains(selectedPlayerUserName);
        }

        return false;
    }

    public void AffirmChangeMuteState()
    {
        // Mute sends CONTROL = !muting. A currently muted player is sent CONTROL false, and an
        // unmuted one CONTROL true.
        Mute(GetMuteStatus());
    }

    public void ShowMuteDialog()
    {
        Debug.Log("Showing mute dialog");
        infoPanelStateController.SetTrigger("Mute");
        // The title reads UNIGNORE when the player is already muted, otherwise IGNORE.
        muteDialogPlayerName.text = (GetMuteStatus() ? "UNIGNORE " : "IGNORE ") + selectedPlayerIngameName;
        UpdateMuteButtonSprite();
    }

    public void ShowReportDialog()
    {
        Debug.Log("Showing report dialog");
        infoPanelStateController.SetTrigger("Report");
        reportDialogPlayerName.text = "REPORT " + selectedPlayerIngameName;
    }

    public void MuteDialogCancelled()
    {
        infoPanelStateController.SetTrigger("Main");
        UpdateMuteButtonSprite();
        Debug.Log("Mute dialog cancelled");
    }

    void Mute(bool muting)
    {
        SFSObject sfsObject = new SFSObject();
        sfsObject.PutUtfString("USERNAME", selectedPlayerUserName);
        sfsObject.PutBool("CONTROL", !muting);
        // The listener is added per request and is removed when a MUTE_USER or REPORT_USER reply arrives.
        GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetMuteResponse);
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("MUTE_USER", sfsObject));
    }

    void OnGetMuteResponse(BaseEvent evt)
    {
        // Every extension response reaches this handler. Only MUTE_USER is acted on. A REPORT_USER
        // reply removes the listener added by SendReport, and other replies leave it in place.
        string text = (string)evt.Params["cmd"];
        if (text == "REPORT_USER")
        {
            GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetMuteResponse);
            return;
        }
        if (text == "MUTE_USER")
        {
            GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetMuteResponse);
            // The status is read when the reply arrives, and that value chooses between the
            // ignored and unignored messages.
            if (GetMuteStatus())
            {
                ShowNotification(NotificationType.PlayerMuted);
            }
            else
            {
                ShowNotification(NotificationType.PlayerUnmuted);
            }
        }
    }

    public void CancelReporting()
    {
        infoPanelStateController.SetTrigger("Main");
    }

    public void UpdateReportReason()
    {
    }

    void Update()
    {
        // The count uses the label's text each frame, for example "12 / " followed by the limit.
        int num = reportText.label.text.Length;
        reportTextCharactherCountLabel.text = num + " / " + reportText.characterLimit;
    }

    public void SendReport()
    {
        // A null value keeps the text or reason left from an earlier report.
        if (reportText.value != null)
        {
            stringReportText = reportText.value;
        }

        if (popupListReasonForReport.value != null)
        {
            stringReportReason = popupListReasonForReport.value;
        }
        // The reported notification is shown before the request is sent, not when the reply
        // arrives.
        ShowNotification(NotificationType.PlayerReported);
        Debug.Log("Sending report   " + selectedPlayerUserName + " " + stringReportText + " " + stringReportReason);
        SFSObject sfsObject = new SFSObject();
        sfsObject.PutUtfString("USERNAME", selectedPlayerUserName);
        sfsObject.PutUtfString("TYPE", stringReportReason);
        sfsObject.PutUtfString("MESSAGE", stringReportText);
        // This uses the same handler as muting. Its REPORT_USER branch only removes the listener.
        GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetMuteResponse);
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("REPORT_USER", sfsObject));
    }

    void ShowNotification(NotificationType type)
    {
        switch (type)
        {
            case NotificationType.PlayerMuted:
                notificationTitleLabel.text = "PLAYER IGNORED";
                notifcationDescriptionText.text = "You can unignore them at any time by pressing the same button.";
                break;

            case NotificationType.PlayerUnmuted:
                notificationTitleLabel.text = "PLAYER UNIGNORED";
                notifcationDescriptionText.text = "You can ignore them at any time by pressing the same button.";
                break;

            case NotificationType.PlayerReported:
                notificationTitleLabel.text = "PLAYER REPORTED";
                notifcationDescriptionText.text = "Thank you.";
                break;
        }
        ShowNotification();
    }

    void ShowNotification()
    {
        // Resetting before playing restarts every fade from the start, even if a previous
        // notification is still fading.
        alphaBackground.ResetToBeginning();
        alphaInner.ResetToBeginning();
        alphaTitle.ResetToBeginning();
        alphaDescription.ResetToBeginning();
        alphaUnderline.ResetToBeginning();

        alphaBackground.PlayForward();
        alphaInner.PlayForward();
        alphaTitle.PlayForward();
        alphaDescription.PlayForward();
        alphaUnderline.PlayForward();

        // This relies on ClickEvent having set remotePlayer.
        remotePlayer.CheckMuteStatus();

        // The notification is moved under the panel's parent before Hide runs, so it is no longer
        // a child of this panel.
        notificationEventTransform.parent = base.transform.parent;
        notificationEventTransform.gameObject.SetActive(true);
        Hide();
    }

    enum NotificationType
    {
        PlayerMuted,
        PlayerUnmuted,
        PlayerReported
    }
}
