using UnityEngine;

/// <summary>
/// Props action that puts the room's mob with key mobKey in charge of the owning prop: once the
/// battle with that mob is won (or lost), the prop goes to stateOnWin (or stateOnLose; an empty
/// state leaves it as it is). It waits until the room has made the mob from its room variable.
/// </summary>
public class ActionAttachMob : InteractionSystem.Actions.Action {

	public string mobKey;
	public string stateOnWin;
	public string stateOnLose;

	public override bool IsReady {
		get { return FindMob() != null; }
	}

	protected override void DoActionImpl (InteractionContext context) {
		Prop prop = NGUITools.FindInParents<Prop>(transform);
		Mob mob = FindMob();
		if (prop != null && mob != null) {
			mob.AttachToProp(prop.Path, stateOnWin, stateOnLose);
		}
	}

	private Mob FindMob () {
		if (ExplorableRoomLogic.instance == null) {
			return null;
		}
		foreach (GameObject go in ExplorableRoomLogic.instance.Mobs.Values) {
			Mob mob = go ? go.GetComponent<Mob>() : null;
			if (mob != null && mob.Key == mobKey) {
				return mob;
			}
		}
		return null;
	}
}
