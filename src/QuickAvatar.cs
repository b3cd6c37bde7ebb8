/*
 * Waits until GameCore has a player avatar config, then loads it into the VisualAvatar by its
 * string form. Once the avatar reports ready, it applies the optional animator controller a single
 * time.
 */
using UnityEngine;
using System.Collections;

public class QuickAvatar : MonoBehaviour {
	public VisualAvatar avatar;

	public RuntimeAnimatorController controller;
	
	public bool loaded = false;

	public int updateRate = 72;

	// Use this for initialization
	IEnumerator Start () {
		if( !avatar ) {
			avatar = GetComponent<VisualAvatar>();
		}

		while( Singleton<GameCore>.Instance.PlayerAvatarConfig == null ) {
			yield return null;
		}

		avatar.ChangePc(Singleton<GameCore>.Instance.PlayerAvatarConfig.ToString());
	}

	void Update()
	{ 
		// The loaded flag ensures the controller is assigned only once, on the first frame the
		// avatar is ready.
		if( loaded == false && avatar.Ready == true ) {
			if( controller ) {
				VisualAvatar.AvatarAction a = new VisualAvatar.AvatarAction();
				a.customController = controller;
				avatar.action = a;
			}

			loaded = true;
		}
	}
}
