/// <summary>
/// This object encapsulates a simple success restul and the original version of the 
/// transaction sent from the client for local apply of changes.
/// </summary>
public struct TransactionResponse
{
    /// <summary>
    /// Carries the sent transaction so the caller can reach the elements it held.
    /// </summary>
    public TransactionResponse(bool success, Transaction transaction)
        : this()
    {
        this.Success = success;
        this.Transaction = transaction;
    }

    public bool Success { get; private set; }

    public Transaction Transaction { get; private set; }
}
