/*
 * AIPlayer that adds a VisualAvatar on start if none exists, loads the NPC look named by
 * avatarConfig, and moves at its base speed with no modifier.
 */
using UnityEngine;

public class SimpleNPCPlayer : AIPlayer  {
    public string avatarConfig = "Bundle:NPC";

    protected override void Start() {
        base.Start();

        if(avatar == null) {
            avatar = gameObject.AddComponent<VisualAvatar>();
        }

        avatar.ChangeNpc(avatarConfig);
    }

    protected override void Update() {
        base.Update();
    }

    protected override float SpeedModifier () {
        return speed;
    }
}
