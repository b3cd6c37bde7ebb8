using UnityEngine;

/// <summary>
/// Common base of the avatar components. VisualAvatar declares everything its subclasses override.
/// </summary>
public class AvatarBase : MonoBehaviour
{
}
