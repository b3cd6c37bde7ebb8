/*
 * Fills a server drop-down once the game core has its server list, and forwards the player's
 * choice back to it. When an explorable room is active, Start first waits out any transaction in
 * progress, then waits for the fetch. It adds one entry per server, then waits for a current
 * server to preselect. SelectServer strips an entry back to the server name before switching.
 */
using UnityEngine;
using System.Collections;

public class ServerPopupList : MonoBehaviour
{
	public UILabel label;
	public UIPopupList serverPopupList;
	
	bool defaultSet = true;

	// Use this for initialization
	private IEnumerator Start ()
    {
		if(ExplorableRoomLogic.instance != null)
		{
			label.text = "Event in Progress, Retry Later";
            while(Requests.RequestManager.Instance.UserTransactionStack.HasTransactionInProgress == true)
			{
				yield return null;
			}
		}
		
		if(!GameCore.Instance.GameServersFetched)
		{
            // A refetch is requested only when the SmartFox zone is Aetherlight; otherwise the
            // loop below only waits.
            if (GameCore.Instance.SmartFox != null && GameCore.Instance.SmartFox.CurrentZone == "Aetherlight")
            {
                GameCore.Instance.RefetchServerInstances();
            }
            
            label.text = "Retrieving Game Server List";
			while(!GameCore.Instance.GameServersFetched)
			{
				yield return null;
			}
		}

		for(int i = 0; i < GameCore.Instance.GameServers.Count; ++i)
		{
			string serverName = GameCore.Instance.GameServers[i].name;
			if(serverName == "No Game Server Found")
			{
				continue;
			}

			if(serverPopupList)
			{
				// assume that maximum users is 500
				float percentage = ((float)GameCore.Instance.GameServers[i].onlinePlayers / 500f) * 100f;
				
				// Padding is the collider width over 0.89 minus 200, filled with dots about
				// fontSize/3 wide: an 890-wide collider and a size 30 font give 800/10 = 80 dots.
				// Load is players over 500, so 250 players reads 50%.
				BoxCollider collider = serverPopupList.GetComponent<BoxCollider>();
				float totalWidth = (collider.size.x / 0.89f) - 150 - 50;
				int ns = (int)(totalWidth / (float)(label.fontSize/ 3f));
				string dots = string.Empty;
				for(int n = 0; n < ns; ++n)
				{
					dots += ".";
				}
                Debug.Log(dots);
				serverPopupList.items.Add(GameCore.Instance.GameServers[i].name + dots + percentage.ToString() + "%");
			}
		}
		
		// Wait for default server to get resolved
		while(GameCore.Instance.CurrentGameServer == null)
		{
			yield return null;
		}
		
		if(serverPopupList && serverPopupList.items.Count > 0)
		{
			serverPopupList.value = GameCore.Instance.CurrentGameServer.name;
		}
	}

	public void SelectServer(string s)
	{
        char[] delim = { '.' };
        // Takes the text before the first dot, so "Alpha....50%" and a bare "Alpha" both give
        // Alpha; a server name containing a dot would be cut short.
        string serverName = s.Split(delim)[0];

		label.text = serverName;
		if(GameCore.Instance.CurrentGameServer != null && GameCore.Instance.CurrentGameServer.name != serverName)
		{
			GameCore.Instance.ChangeGameServer(serverName);
		}
	}
	
	public void OnPopupChange()
	{
		if(serverPopupList)
		{
			SelectServer(serverPopupList.value);
		}
	}
}	
