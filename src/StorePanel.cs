/*
 * Lists purchasable memberships. On Start it asks the server for them. The matching reply creates
 * one StoreMembership per entry under the grid, with its name, formatted price and id, then lays
 * the grid out.
 */
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

public class StorePanel : UIGamePanel
{
	#region Public Variables
    public GameObject storeMembershipPrefab;
    public UISprite overlay;
    public UIGrid grid;
    #endregion

	#region Lifecycle Methods
    void Start()
    {
        GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetStoreMemberships);
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("GET_STORE_MEMBERSHIPS", new SFSObject()));
    }

    #endregion

	public override void Show()
	{
		base.Show();
	}

	public override void Hide()
	{	
		base.Hide();
	}

    void OnGetStoreMemberships(BaseEvent evt)
    {
        // Every extension response reaches this listener, so other commands are ignored. The
        // listener is removed after the first GET_STORE_MEMBERSHIPS reply, so later replies add
        // nothing.
        string cmd = (string)evt.Params["cmd"];
        if (cmd == "GET_STORE_MEMBERSHIPS")
        {
            GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetStoreMemberships);

            ISFSObject obj = (SFSObject)evt.Params["params"];
            ISFSArray storeMemberships = obj.GetSFSArray("storeMemberships");
            foreach (ISFSObject storeMembership in storeMemberships)
            {
                GameObject go = NGUITools.AddChild(grid.gameObject, storeMembershipPrefab);
                StoreMembership sm = go.GetComponent<StoreMembership>();

                sm.name.text = storeMembership.GetUtfString("name");
                // cost is in hundredths: 1999 becomes 19.99 and is shown as $19.99.
                sm.price.text = "$" + (storeMembership.GetInt("cost") / 100.0f).ToString("0.00");
                sm.storeMembershipId = storeMembership.GetInt("store_membership_id");
               
            }

            grid.Reposition();
        }
    }
}
