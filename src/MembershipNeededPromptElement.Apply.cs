using Sfs2X.Entities.Data;

public partial class MembershipNeededPromptElement
{
    /// <summary>
    /// The server answer may carry a "message" to show with the prompt; without one the handler
    /// gets null.
    /// </summary>
    public override bool Apply(ISFSObject obj)
    {
        return Apply(obj.ContainsKey("message") ? obj.GetUtfString("message") : null);
    }
}
