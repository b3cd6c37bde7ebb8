/// <summary>
/// Transaction elements that GameCore builds for server outcomes.
/// </summary>
public partial class GameCore
{
    /// <summary>
    /// A MEMBERSHIP_NEEDED outcome shows the membership panel, with the server's message when it
    /// sends one.
    /// </summary>
    public TransactionElement CreateMembershipNeededTransactionElement()
    {
        return new MembershipNeededPromptElement(delegate(string message)
        {
            GetMembershipPanel panel = UIGamePanelManager.Instance.Show<GetMembershipPanel>();
            if (panel == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(message))
            {
                panel.description.text = message;
            }
            return true;
        });
    }
}
