/*
 * Plays the assigned Animation's default clip on Awake, if one is set.
 */
using UnityEngine;

public class PlayAnimation : MonoBehaviour
{
    [SerializeField]
    private Animation anim;

    void Awake()
    {
        if (anim)
        {
            anim.Play();
        }
    }
}
