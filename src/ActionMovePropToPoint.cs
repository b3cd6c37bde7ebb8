/*
 * Action that moves a named prop of the current room from a start pose toward a destination over
 * several frames. PreAction resolves the prop by name, DoActionImpl resets progress and captures
 * the start and end poses, and Update advances a 0 to 1 completion value each frame until
 * IsFinished reports true. A missing start point or destination falls back to the prop's current
 * pose.
 */
using UnityEngine;

[CinemaDirector.CutsceneItemAttribute("Props", "MovePropToPoint", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionMovePropToPoint : InteractionSystem.Actions.Action {
	
	public enum MoveType {Location, Rotation, LocAndRot, LocAndFace}
	public enum MoveMethod {Speed, Timed}
	
	/// <summary>
	/// Set by Setup and never cleared, so Update keeps calling Move, which returns early once
	/// complete.
	/// </summary>
	private bool updating = false;
	
	public Transform destination;
	public Transform startPoint;
	public MoveType moveType = MoveType.Location;
	public MoveMethod moveMethod = MoveMethod.Speed;
	
	/// <summary>
	/// Interpolation progress; the action counts as finished once it reaches 1.
	/// </summary>
	private float completion = 0f;
	public string propName;
	private Transform propTransform;
	
	/// <summary>
	/// Progress per second in Speed mode; total seconds for the move in Timed mode.
	/// </summary>
	public float value = 1f;
	
	private Vector3 startLoc = Vector3.zero;
	private Quaternion startRot = new Quaternion(0f, 0f, 0f, 0f);
	private Vector3 endLoc = Vector3.zero;
	private Quaternion endRot = new Quaternion(0f, 0f, 0f, 0f);
	
	
	protected override void DoActionImpl (InteractionContext context)
	{
		Setup();
	}
	
	private void Update()
	{
		if(updating) Move();
	}
	
	private void Setup(){
		updating = true;
		completion = 0f;
		
		if(propTransform == null) {
			// With no resolved prop, the action is marked complete so that IsFinished is true at
			// once.
			completion = 1f;
			return;
		}

		// Target
		if(destination == null) {
			endLoc = propTransform.transform.position;
			endRot = propTransform.transform.rotation;
		} else {
			endLoc = destination.position;
			endRot = destination.rotation;
		}

		// Origin
		if(startPoint == null) {
			startLoc = propTransform.transform.position;
			startRot = propTransform.transform.rotation;
			
		} else {
			startLoc = startPoint.transform.position;
			startRot = startPoint.transform.rotation;
		}
	}
	
	private void Move()
	{
		if (completion >= 1f) {return;}
		
		// setup the timing...
		float lerpSpeed = 0f;
		if(moveMethod == MoveMethod.Timed) {
			// Example: value 2 in Timed mode gives a rate of 0.5 per second, so completion reaches
			// 1 after 2 seconds.
			lerpSpeed = 1f/value; // sec, NOT multiply, correct!
		} else {
			lerpSpeed = this.value;
		}
		// Completion can pass 1 on the last frame, but Vector3.Lerp and Quaternion.Lerp clamp
		// their parameter, so the prop lands exactly on the end pose.
		completion += Time.deltaTime * lerpSpeed;
		
		// Do movement:
		if(moveType == MoveType.Location || moveType == MoveType.LocAndRot || moveType == MoveType.LocAndFace) {
			if(moveType == MoveType.LocAndFace) {
				// LocAndFace turns the prop toward the end point each frame instead of
				// interpolating rotation.
				propTransform.transform.LookAt(endLoc);
			}
			propTransform.transform.position = Vector3.Lerp(startLoc, endLoc, completion);
		}
		
		// Do Rotation:
		if(moveType == MoveType.Rotation || moveType == MoveType.LocAndRot) {
			propTransform.transform.rotation = Quaternion.Lerp(startRot, endRot, completion);
		}
	}
	
	public override bool IsFinished
	{get{return completion >= 1f;}}
	
	protected override void PreAction ()
	{
		// PreAction must run before Setup, since Setup depends on propTransform resolved here.
		ExplorableRoomLogic room = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;
		
		Prop moveObject = room.FindProp(propName);
		if(moveObject != null) {propTransform = moveObject.transform;}
	}
	
	public override string ValidityErrors {
		get {
			string errorMessage = string.Empty;
			errorMessage += base.ValidityErrors;
			
			if(destination == null && startPoint == null) {errorMessage += "\n[Destination] and [Start Point] are both NULL.";}
			

			if(string.IsNullOrEmpty(propName)) {errorMessage += "\n[Prop Name] is NULL or Empty.";}
			return errorMessage;
		}
	}
}
