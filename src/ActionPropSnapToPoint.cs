/*
 * Action that instantly copies Target's position and rotation onto a prop, which is looked up by
 * name in the current room when the action is prepared.
 */
using UnityEngine;



[CinemaDirector.CutsceneItemAttribute("Props", "SnapToPoint", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionPropSnapToPoint : InteractionSystem.Actions.Action {
	
	public Transform Target;
	public string propName;
	private Prop prop;
	
	protected override void PreAction ()
	{
		ExplorableRoomLogic room = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;
		prop = room.FindProp(propName);
	}
	
	public override string ValidityErrors {
		get {
			string errorMessage = string.Empty;
			errorMessage += base.ValidityErrors;

			if(string.IsNullOrEmpty(propName)) {errorMessage += "\n[Prop Name] is NULL or Empty.";}
			return errorMessage;
		}
	}
	protected override void DoActionImpl (InteractionContext context)
	{
		// If the name matched nothing, the action only logs and leaves the scene unchanged.
		if(prop == null) {
			Debug.Log("The prop is NULL");
			return;
		}
		prop.transform.position = Target.position;
		prop.transform.rotation = Target.rotation;
	}
}
