using UnityEngine;

namespace Battle
{
	/// <summary>
	/// Shakes the battle camera. A shake lasts while its countdown (shake) is above zero; the
	/// countdown falls by decreaseFactor per second and the camera is pushed up to shakeAmount
	/// away from where it rests.
	/// </summary>
	public class BattleRoomCamera : MonoBehaviour
	{
		private float shake;
		private float shakeAmount;
		private float decreaseFactor;
		private Vector3 restPosition;
		private bool isShaking;

		/// <summary>
		/// A shake added while one runs takes over with the stronger of the two.
		/// </summary>
		public void AddShake(CameraShakeDetails details)
		{
			if (!isShaking)
			{
				restPosition = transform.localPosition;
				isShaking = true;
				shakeAmount = 0f;
			}

			shake = Mathf.Max(shake, details.shake);
			shakeAmount = Mathf.Max(shakeAmount, details.shakeAmount);
			decreaseFactor = details.decreaseFactor;
		}

		void LateUpdate()
		{
			if (!isShaking) return;

			if (shake > 0f)
			{
				transform.localPosition = restPosition + Random.insideUnitSphere * shakeAmount;
				shake -= Time.deltaTime * decreaseFactor;
			}
			else
			{
				shake = 0f;
				transform.localPosition = restPosition;
				isShaking = false;
			}
		}
	}
}
