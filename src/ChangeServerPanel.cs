using UnityEngine;

public class ChangeServerPanel : UIGamePanel
{
	void Start () 
	{
	
	}

	/// <summary>
	/// Every close path ends here, including HideThisPanel buttons, since they call the virtual
	/// Hide.
	/// </summary>
	public override void Hide()
	{
		// Only hide the panel if we're not trying to connect / change servers
		if (Singleton<GameCore>.Instance.Status != GameStatus.Connecting)
		{
			base.Hide();
		}
	}
}
