using UnityEngine;

/// <summary>
/// CharacterAnimator puts this on every animated character: the character's animation events
/// call ShowSplash to bring up the NPC splash panel.
/// </summary>
public class NpcSplashScreen : MonoBehaviour
{
	public void ShowSplash()
	{
		UIGamePanelManager.Instance.Show<UINpcSplashPanel>(true);
	}
}
