namespace InteractionSystem.Manager.Queue
{
	/// <summary>
	/// A question put to the prop manager about a prop, e.g. whether it may change to a state.
	/// </summary>
	public class PropManagerQuery
	{
		public QueryType Type { get; private set; }
		public Prop Prop { get; private set; }
		public string StateName { get; private set; }

		public PropManagerQuery(QueryType type, Prop prop, string stateName)
		{
			Type = type;
			Prop = prop;
			StateName = stateName;
		}
	}
}
