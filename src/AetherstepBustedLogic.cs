using UnityEngine;

/// <summary>
/// The broken aetherstep: its animator plays the unstable or the jittery loop, following
/// brokenState: the animator bool named after each state is true for the current one only.
/// </summary>
public class AetherstepBustedLogic : MonoBehaviour
{
	public enum BrokenState
	{
		Unstable,
		Jittery
	}

	public BrokenState brokenState = BrokenState.Unstable;
	public Animator anim;

	private BrokenState shownState;
	private bool shown = false;

	void Start()
	{
		if (anim == null)
		{
			anim = GetComponentInChildren<Animator>();
		}
	}

	void Update()
	{
		if (anim == null || (shown && shownState == brokenState))
		{
			return;
		}

		anim.SetBool(BrokenState.Unstable.ToString(), brokenState == BrokenState.Unstable);
		anim.SetBool(BrokenState.Jittery.ToString(), brokenState == BrokenState.Jittery);
		shownState = brokenState;
		shown = true;
	}
}
