/// <summary>
/// List of things a tint can be applied to.
/// </summary>
public enum ColorTintedItem
{
    /// <summary>
    /// Hair is 0 and the default of an unset field. Values run 0 to 3.
    /// </summary>
    Hair,
    Eyes,
    Clothes,
    Head
}
