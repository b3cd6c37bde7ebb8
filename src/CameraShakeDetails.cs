using System;

/// <summary>
/// One camera shake: shake is the countdown, falling by decreaseFactor per second, and
/// shakeAmount the greatest offset while it runs.
/// </summary>
[Serializable]
public struct CameraShakeDetails
{
	public float shake;
	public float shakeAmount;
	public float decreaseFactor;

	public CameraShakeDetails(float shake, float shakeAmount, float decreaseFactor)
	{
		this.shake = shake;
		this.shakeAmount = shakeAmount;
		this.decreaseFactor = decreaseFactor;
	}
}
