/*
 * Switches the journal scroll view between the Pages, Sections and Episodes views by trigger name.
 * A new name sets the trigger on both animators and shows the scroll arrows only for Pages. It
 * then records the focus, tells the viewer, and resets the menu animator's other triggers. Without
 * that reset, an earlier trigger could stay set and fire a later transition.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollviewControl : MonoBehaviour
{
    public UIJournalViewer JournalViewer;
    public Animator ScrollviewPositioner;
    public Animator MenuAnimator;
    public string currentFocus = string.Empty;
    List<string> Triggers = new List<string>() { "Pages", "Sections", "Episodes" };
    public GameObject ArrowScrollLeft;
    public GameObject ArrowScrollRight;

    public void FocusScrollView(string s)
    {
        // Repeating the current focus returns early, so no trigger is set twice.
        if (currentFocus == s)
        {
            return;
        }
        ScrollviewPositioner.SetTrigger(s);
        ShowMenuElements(s);
        currentFocus = s;
        JournalViewer.UpdateFocus(s);
        ResetAllTriggers(s);
    }

    void ShowMenuElements(string s)
    {
        Debug.Log("setting menu -> " + s);
        MenuAnimator.SetTrigger(s);
        if(s == "Pages")
        {
            // set the back arrow active
            if (ArrowScrollLeft)
            {
                ArrowScrollLeft.SetActive(true);
            }
            if (ArrowScrollRight)
            {
                ArrowScrollRight.SetActive(true);
            }
        }
        else
        {
            // set the back arrow inactive
            if (ArrowScrollLeft)
            {
                ArrowScrollLeft.SetActive(false);
            }
            if (ArrowScrollRight)
            {
                ArrowScrollRight.SetActive(false);
            }
        }
    }

    void ResetAllTriggers(string s)
    {
        foreach (string t in Triggers)
        {
            if (s != t)
            {
                // Only the menu animator's triggers are reset. The positioner's are left as they
                // are.
                MenuAnimator.ResetTrigger(t);
            }
        }
    }
}
