/*
 * One store entry: Buy opens PaymentPanel as non-modal and hands it this entry's
 * storeMembershipId, which the payment request later sends.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class StoreMembership : MonoBehaviour 
{
    public UILabel name;
    public UILabel price;
    public int storeMembershipId;

	public void Buy()
	{
        PaymentPanel panel = UIGamePanelManager.Instance.Show<PaymentPanel>(false);
        panel.storeMembershipId = storeMembershipId;
	}
}
