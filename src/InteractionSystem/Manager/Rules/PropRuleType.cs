namespace InteractionSystem.Manager.Rules
{
	/// <summary>
	/// The rule a prop follows (the prop node's "rule" attribute).
	/// </summary>
	public enum PropRuleType
	{
		NoRule,
		/// <summary>
		/// At most a set number of the props of one type may be in the limited state at once.
		/// </summary>
		Limit
	}
}
