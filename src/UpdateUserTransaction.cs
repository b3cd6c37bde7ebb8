/*
 * Transaction sent under the extension id UPDATE_USER_TRANSACTION whose response handler applies
 * the server's outcomes on the client. After the base RESULT_CODE check succeeds, each object in
 * the outcomes array is turned into an element by TransactionElement.CreateFromSFSObject. That
 * element's Apply is then called, and one summary of all outcomes is logged.
 */
using UnityEngine;

using Sfs2X;
using Sfs2X.Entities.Data;

/// <summary>
/// A transaction that updates something about the user
/// </summary>
public class UpdateUserTransaction : Transaction
{
	protected override string Id
	{
		get
		{
			return "UPDATE_USER_TRANSACTION";
		}
	}

	public UpdateUserTransaction(SmartFox sf, System.Action<TransactionResponse> onResponse, string debugName)
		: base(sf, onResponse, debugName)
	{
	}

	protected override TransactionResponse ProcessResponse(SFSObject evtParams)
	{
        TransactionResponse transaction = base.ProcessResponse(evtParams);
        // On failure, no outcome is applied and the response is returned with Success false.
        if (!transaction.Success)
        {
            Debug.LogError("[Transactions] Server-side processing of transaction=" + DebugName + " failed!");
            return transaction;
        }

        ISFSArray outcomes = evtParams.GetSFSArray("outcomes");
        // A successful response without an outcomes array still counts as a success.
        if (outcomes == null)
        {
            return transaction;
        }

        // Log outcomes for debugging
        var message = "Received server response to transaction=" + DebugName + ", outcomes=" + outcomes.Count;
        for (int i = 0; i < outcomes.Count; i++)
        {
            ISFSObject obj = outcomes.GetSFSObject(i);
            if (obj == null)
            {
                continue;
            }

            // Create transaction element and apply transaction
            TransactionElement e = TransactionElement.CreateFromSFSObject(obj);
            // CreateFromSFSObject throws NotSupportedException for an unknown type. An
            // unrecognised outcome therefore ends the loop, leaving later outcomes unapplied.
            if (e == null)
            {
                continue;
            }

            e.Apply(obj);
            // Each element's ToString adds one line, so three outcomes log a header with
            // outcomes=3 followed by three lines.
            message += "\n" + e;
        }

        Log.TrackInfo("Transactions", message);
		return transaction;
	}
}
