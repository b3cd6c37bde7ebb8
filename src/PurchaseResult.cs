/// <summary>
/// Class used to return the results of an 
/// attempt to make a purchase
/// </summary>
public struct PurchaseResult
{
    // Whether the request for purchase was successful
    public bool Success;

    // The result of the purchase request in human readable terms.
    public string Message;

    // Was the purchase successful but should we still not show a purchase failed screen?
    public bool DontShowFailFeedback;
}
