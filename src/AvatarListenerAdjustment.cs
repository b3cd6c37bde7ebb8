using UnityEngine;

/// <summary>
/// Where the game hears from: the audio listener's object, which follows the local player (at ear
/// height) or any other object, such as a battle camera. The fog's audio filters are put on it.
/// There is one across scene loads; Create makes it when there is none.
/// </summary>
public class AvatarListenerAdjustment : MonoBehaviour
{
    // The player's transform is at their feet
    private static readonly Vector3 PlayerEarOffset = new Vector3(0f, 1.5f, 0f);

    private Transform target;
    private Vector3 offset;

    public static AvatarListenerAdjustment Create()
    {
        var existing = FindObjectOfType<AvatarListenerAdjustment>();
        if (existing)
        {
            return existing;
        }

        var go = new GameObject("AvatarListener");
        DontDestroyOnLoad(go);
        return go.AddComponent<AvatarListenerAdjustment>();
    }

    public void KeepAttachedToObject(Transform t)
    {
        target = t;
        offset = Vector3.zero;
        Follow();
    }

    public void KeepAttachedToPlayer(Transform player)
    {
        target = player;
        offset = PlayerEarOffset;
        Follow();
    }

    void LateUpdate()
    {
        Follow();
    }

    /// <summary>
    /// A destroyed target leaves the listener where it was.
    /// </summary>
    private void Follow()
    {
        if (!target)
        {
            return;
        }

        transform.position = target.position + offset;
        transform.rotation = target.rotation;
    }
}
