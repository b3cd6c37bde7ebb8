/// <summary>
/// Represents the collision type so the correct affect can 
/// be applied to the player depending on what we are colliding with
/// </summary>
public enum CollisionType
{
    /// <summary>
    /// FloorCollision is 0, and so is the value of an unset field.
    /// </summary>
    FloorCollision,
    PicketCollision
}
