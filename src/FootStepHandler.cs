/*
 * Holds the footstep sound for an avatar and makes sure a FootStepCollider exists under the same
 * parent. FootStepEnterTrigger relies on that collider to find this handler and change its sound.
 */
using Requests;
using UnityEngine;

public class FootStepHandler : MonoBehaviour {

	public string FootstepSound { get; set; }

	private VisualAvatar avatar;
	private FootStepCollider footstepCollider;

	private void Start() {
		CreateFootStepCollider();
	}

	private void CreateFootStepCollider() {
		if (footstepCollider == null) {
			// Falls back to this transform when there is no parent.
			var footStepParent = transform.parent ?? transform;
			footstepCollider = footStepParent.GetComponentInChildren<FootStepCollider>();
			if (footstepCollider == null) {
				var footStepGO = new GameObject("FootStepCollider");
				footstepCollider = footStepGO.AddComponent<FootStepCollider>();
				footStepParent.AddChild(footStepGO.transform, true);
			}
		}
	}

	public void PlayFootStepSound(int evenIfNotRunning = 0) {
		if (avatar == null) {
			avatar = GetComponentInParent<VisualAvatar>();
			CreateFootStepCollider();
		}
		// Always play if evenIfNotRunning is not 0, otherwise only play if the avatar is running.
		if (avatar != null && (avatar.IsRunning || evenIfNotRunning != 0)) {
			AR_AudioManager.Instance.PlayFootStepSound(transform, FootstepSound);
		}
	}
	
}
