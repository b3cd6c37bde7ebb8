using UnityEngine;

/// <summary>
/// The splash that introduces an NPC. It hides itself after displayTime seconds, or earlier when
/// clicked.
/// </summary>
public class UINpcSplashPanel : UIGamePanel
{
	[SerializeField]
	private float displayTime = 3f;

	public override void Show()
	{
		base.Show();
		Invoke("Hide", displayTime);
	}

	public override void Hide()
	{
		CancelInvoke("Hide");
		base.Hide();
	}

	void OnClick()
	{
		Hide();
	}
}
