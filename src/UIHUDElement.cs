/*
 * Shows and hides a HUD widget through its Animation when one is present, and otherwise by
 * toggling the GameObject; isShowing turns repeated calls into no-ops, and the SkipAnim variants
 * also move the first animation state's time.
 */
using UnityEngine;

public class UIHUDElement : MonoBehaviour
{
    /// <summary>
    /// Flips as soon as Show or Hide is called, not when an animation ends.
    /// </summary>
    public bool isShowing;
    public Animation animation;
    protected virtual void Start()
    {
        // An Animation set in the inspector takes priority; the component on this GameObject is
        // only a fallback.
        if(!animation)
        {
            animation = GetComponent<Animation>();
        }
    }

    public virtual void Show()
    {
        if (!isShowing)
        {
            // When an animation is present, the GameObject is never activated here.
            if (animation)
            {
                animation.Reset();
                animation.Play();
            }
            else
            {
                gameObject.SetActive(true);
            }
            isShowing = true;
        }
    }

    public virtual void ShowSkipAnim()
    {
        if (!isShowing)
        {
            if (animation)
            {
                animation.Reset();
                animation.Play();
                // Because of the break, only the first enumerated state gets its time set, here to
                // 1 after Play.
                foreach (AnimationState state in animation)
                {
                    state.time = 1f;
                    break;
                }
            }
            else
            {
                gameObject.SetActive(true);
            }
            isShowing = true;
        }
    }

    public virtual void Hide()
    {
        if (isShowing)
        {
            if (animation)
            {
                animation.Reverse(); 
            }
            else
            {
                gameObject.SetActive(false);
            }
            isShowing = false;
        }
    }

    public virtual void HideSkipAnim()
    {
        if (isShowing)
        {
            if (animation)
            {
                animation.Reverse();
                foreach (AnimationState state in animation)
                {
                    state.time = 0;
                    break;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
            isShowing = false;
        }
    }
}
