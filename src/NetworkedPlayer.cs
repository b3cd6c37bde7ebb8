/*
 * Gives a networked player its avatar and HUD name tag from the user's server variables. Start
 * applies the "avatar" variable, or a default config if it is absent, and starts a coroutine that
 * builds the label once the HUD exists. ChangeLevel has no effect until that label has been
 * created.
 */
using System.Collections;
using Sfs2X.Entities;
using UnityEngine;

public class NetworkedPlayer : BasePlayer 
{
	public User user;

    [SerializeField] private TypingIndicator typingIndicator;
	
	[SerializeField]
	ExrPlayerLabel playerLabelPrefab;
	public ExrPlayerLabel playerLabel;
	
	protected override void Start ()
	{
	    if (user == null)
	    {
		    Debug.LogError ("No user attached to this player!");
	    }

	    string avatar = string.Empty;
		if(user.ContainsVariable("avatar"))
		{
			avatar = user.GetVariable("avatar").GetStringValue();
		}
		else
		{
			avatar = AvatarConfig.CreateDefault(true).ToString();
		}

        StartCoroutine(AddNameTagToUI());
		this.avatar.ChangePc(avatar);
		base.Start ();
	}

    IEnumerator AddNameTagToUI()
    {
        // Polls once per frame, because the label is parented under the HUD's name-tag root.
        while (UIGamePanelManager.Instance == null || UIGamePanelManager.Instance.TheHUD == null)
        {
            yield return null;
        }
        if (playerLabelPrefab)
        {
            playerLabel = Instantiate(playerLabelPrefab) as ExrPlayerLabel;
            UIGamePanelManager.Instance.TheHUD.NameTagsParent.transform.AddChild(playerLabel.transform, true);
            playerLabel.Initialise(this, user);

            // A user without a "level" variable is shown as level 0.
            if (user.ContainsVariable("level"))
            {
                ChangeLevel(user.GetVariable("level").GetIntValue());
            }
            else
            {
                ChangeLevel(0);
            }
        }
    }
      
  
	public void ChangeLevel(int level)
	{
		if(playerLabel)
		{
			playerLabel.ChangeLevel(level);
		}
	}

    public void ChangeIsChatting(bool isChatting)
    {
        if (typingIndicator != null)
        {
            typingIndicator.Show(isChatting);
        }
    }

	public virtual void CreatePlayerInfoPanel()
	{
		//Do not do anything here
	}
}
