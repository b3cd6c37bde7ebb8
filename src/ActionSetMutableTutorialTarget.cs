/*
 * Points the tutorial at the first prop in Targets whose matching entry in TargetItemKeys the
 * player has no user item for. AssessState finds that index, and DoActionImpl looks the prop up by
 * name in the room. Once every key is held, it targets FinalTarget instead.
 */
using UnityEngine;
using CinemaDirector;
using System.Collections.Generic;
using InteractionSystem;

[CutsceneItem("None", "SetMutableTutorialTarget", CutsceneItemGenre.ActorItem)]
public class ActionSetMutableTutorialTarget : InteractionSystem.Actions.Action
{
    public  string          FinalTarget;
    public float                DisplayTutorialDelay = 0;
    public List<string>         Targets              = new List<string>();
    public List<string>         TargetItemKeys       = new List<string>();

    public ActionSetMutableTutorialTarget()
    {
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        int update = AssessState();

        // A negative result means every key in TargetItemKeys is held.
        if (update < 0)
        {
            // If the named prop is not found, the tutorial target is left unchanged.
            Prop prop = ExplorableRoomLogic.instance.FindProp(FinalTarget);

            if (prop != null && prop.gameObject != null)
            {
                if (FinalTarget.Length <= 0)
                {
                    Debug.Log ("Calling remove target");

                    UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget();
                }

                UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(prop.gameObject, false, DisplayTutorialDelay);
            }
        }
        else
        {
            Prop prop = ExplorableRoomLogic.instance.FindProp(Targets[update]);

            if (prop != null && prop.gameObject != null)
            {
                UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(prop.gameObject, false, DisplayTutorialDelay);
            }
        }
    }

    private int AssessState ()
    {
        // TargetItemKeys is indexed in step with Targets, so it needs at least as many entries.
        // For example, holding key 0 but not key 1 returns 1, which selects Targets[1].
        for (int i = 0; i < Targets.Count; i++)
        {
            Item.UserItem userItem = Item.ItemManager.Instance.GetUserItem (TargetItemKeys [i]);

            // Only a missing user item counts as not held; an existing entry with count zero
            // passes.
            if (userItem == null)
            {
                Debug.Log ("Player does not have  " + TargetItemKeys [i]);
                return i;
            }
        }

        return -1;
    }

    public override string ValidityErrors
    {
        get
        {
            string errorString = string.Empty;

            errorString += base.ValidityErrors;

            return errorString;
        }
    }
}
