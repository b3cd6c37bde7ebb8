using System;
using UnityEngine;

namespace InteractionSystem.Actions
{
	/// <summary>
	/// Where the room camera goes for a cutscene or dialog, and how it gets there.
	/// </summary>
	[Serializable]
	public class CutsceneCameraSettings
	{
		public Transform PositionTarget;
		public Transform LookAtTarget;
		public Vector3 PosOffset = Vector3.zero;
		public Vector3 RotOffset = Vector3.zero;
		public float FOVTarget = 60.0f;
		public float TimeToSwitch = 1.0f;
		public iTween.EaseType EasingFunc = iTween.EaseType.easeInOutSine;
		public bool UseCrossFade = false;
		public bool ShowHUDAfter = true;
	}
}
