using System.Collections.Generic;

using Sfs2X;
using Sfs2X.Entities.Data;

/// <summary>
/// A Transaction describes a set of changes that need to be verified and applied by the server. 
/// The outcome should be applied immediately when sent successfully to the server.
/// </summary>
public abstract class Transaction : TAExtensionRequest<TransactionResponse>
{
	// Immutable set of element inside this transaction
	private readonly List<TransactionElement> tElements;

	// Data sent over the wire
	private readonly ISFSArray elements;

	public Transaction(SmartFox sf, System.Action<TransactionResponse> onResponse, string debugName)
		: base(sf, onResponse)
	{
		this.tElements = new List<TransactionElement>();
		this.elements = new SFSArray();
		this.SizeInBytes = 0;
		this.Vars.PutSFSArray("elements", elements);

		DebugName = debugName;
	}

	public int ElementCount
	{
		get
		{
			// Equal to the tElements count, because both lists grow and shrink together.
			return elements.Count;
		}
	}

	public IEnumerable<TransactionElement> Elements
	{
		get
		{
			return tElements;
		}
	}

	public string DebugName { get; private set; }

	public long SizeInBytes { get; private set; }

	/// <summary>
	/// Iterates through list of elements and removes superseded transactions
	/// </summary>
	public void RemoveAnySupersededBy(TransactionElement e)
	{
		// Remove older quest updates
		for (int i = 0; i < tElements.Count; i++)
		{
			// tElements and elements are index-aligned, so removals must hit the same index in
			// both.
			TransactionElement existing = tElements[i];
			if (existing == null || !existing.IsSupersededBy(e))
			{
				continue;
			}

			tElements.RemoveAt(i);
			elements.RemoveElementAt(i);

			if (tElements.Count == 0)
			{
				break;
			}

			// Steps back so that the element shifted into slot i is checked too.
			i--;
		}
	}

	/// <summary>
	/// Append a new transaction element to this transaction. 
	/// </summary>
	public bool AddElement(TransactionElement e)
	{
		// One cannot add a null transaction element
		if (e == null)
		{
			return false;
		}

		// When serialization returns null, the element is rejected and neither list changes.
		ISFSObject data = e.ToSFSObject();
		if (data == null)
		{
			return false;
		}

		// When successful, append this item
		tElements.Add(e);
		elements.AddSFSObject(data);

		return true;
	}

	/// <summary>
	/// Success depends only on RESULT_CODE. Outcomes are handled in subclasses.
	/// </summary>
	protected override TransactionResponse ProcessResponse(SFSObject evtParams)
	{
		bool result = this.IsResponseOk(evtParams);

		return new TransactionResponse(result, this);
	}
}
