/// <summary>
/// A drop-down list drawn with Unity's immediate GUI; the developer console keeps one for rooms and
/// one for items.
/// </summary>
public class OnGUIPopup
{
}
