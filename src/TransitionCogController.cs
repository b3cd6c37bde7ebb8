using UnityEngine;

/// <summary>
/// The cog on a room portal: it turns while the portal's countdown runs and stops when it ends.
/// </summary>
public class TransitionCogController : MonoBehaviour
{
	public Spin cogSpin;
	public UITweener activeTween;
	public Vector3 activeRotationsPerSecond = new Vector3(0f, 0f, -0.5f);

	void Awake()
	{
		if (cogSpin == null)
		{
			cogSpin = GetComponentInChildren<Spin>();
		}
		SetStateToActive(false);
	}

	public void SetStateToActive(bool active)
	{
		if (cogSpin)
		{
			cogSpin.SetRotationsPerSecond(active ? activeRotationsPerSecond : Vector3.zero);
		}

		if (activeTween)
		{
			activeTween.Play(active);
		}
	}
}
