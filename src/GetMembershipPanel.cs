/*
 * Membership gate: on Start it deactivates the local player object and listens for user-variable
 * updates. When the local user's membership variable turns true, it removes the listener,
 * reactivates the player and hides. GoToStore opens the store panel.
 */
using System;
using System.Collections;
using UnityEngine;
using Sfs2X.Core;
using Sfs2X.Entities;

public class GetMembershipPanel : UIGamePanel
{
    public UILabel description;

    private void Start()
    {
        ExplorableRoomLogic.instance.localPlayer.gameObject.SetActive(false);
        Singleton<GameCore>.Instance.SmartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);
    }

    public void GoToStore()
    {
        UIGamePanelManager.Instance.Show<StorePanel>();
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

    private void OnUserVariableUpdate(BaseEvent evt)
    {
        ArrayList changedVars = (ArrayList)evt.Params["changedVars"];
        SFSUser user = (SFSUser)evt.Params["user"];
        if (user == Singleton<GameCore>.Instance.LocalUser)
        {
            // Both tests must pass: membership must be in this update's change list and must now
            // read true.
            if (changedVars.Contains("membership") && user.GetVariable("membership").GetBoolValue())
            {
                Singleton<GameCore>.Instance.SmartFox.RemoveEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);
                ExplorableRoomLogic.instance.localPlayer.gameObject.SetActive(true);
                Hide();
            }
        }
    }
}
