using UnityEngine;

/// <summary>
/// What a trigger was fired with: the prop that was used and, when the player used an item on it,
/// that item. A prop on its own converts to a context holding just that prop.
/// </summary>
public class InteractionContext
{
	public Prop prop;
	public Item.UserItem item;

	public static implicit operator InteractionContext(Prop prop)
	{
		if (prop == null)
			return null;

		InteractionContext context = new InteractionContext();
		context.prop = prop;
		return context;
	}
}
