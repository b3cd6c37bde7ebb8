/*
 * Mirrors this object's hover state into a named Animator bool, finding the Animator by object
 * name at start if unassigned; hovering in also clears Idle, and hovering out schedules Delay
 * after half a second.
 */
using UnityEngine;

public class UIOnHoverAnimatorTrigger : MonoBehaviour {

	public Animator anim;
	public string GameObjectName;
	public string triggerName;
	private float delayLength = 0.5f;

	void Start(){
		if(anim == null){
			anim = GameObject.Find(GameObjectName).GetComponent<Animator>();
		}
	}

	public void OnHover(bool isOver){
		anim.SetBool(triggerName,isOver);
		if(!isOver){
			Invoke("Delay", delayLength);
		}
		else{
			anim.SetBool("Idle", false);
		}
	}

	void Delay(){
		if(!anim.GetBool("Head") && !anim.GetBool("Eyes") && !anim.GetBool("Clothes") && !anim.GetBool("Skin")){
		}
	}
}
