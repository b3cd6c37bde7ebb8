/*
 * Holds the NGUI position tweens for the persistent menu and exposes them through a static
 * instance. It restarts the menu strip on Home, closes or opens the strip on request, and slides
 * one of two Bible toggles in or out. The large toggle is used when Overwatch reports the bridge
 * position and the small one otherwise, and bibleOut remembers whether a Bible is out.
 */
using UnityEngine;

public class PersistentMenuController : MonoBehaviour
{
	public TweenPosition storyTitleItemTween;
	public TweenPosition UIGridWindowTween;
	public TweenPosition controlPadTween;
    public TweenPosition bibleLargeToggle;
    public TweenPosition bibleSmallToggle;
    public TweenPosition audioToggle;
    public TweenPosition comicToggle;
    /// <summary>
    /// Flipped by ToggleBible and cleared by HomeButtonClicked; ShowBible reads it so a Bible
    /// already out is not toggled back in.
    /// </summary>
    private bool bibleOut = false;
    public static PersistentMenuController instance;
    
	public void HomeButtonClicked()
	{
		MenuElementController.instance.ResetStrip();
		MenuElementController.instance.PlayStrip ();
        // Both Bibles are pulled back here, whichever one was out.
        bibleLargeToggle.PlayReverse();
        bibleSmallToggle.PlayReverse();
        bibleOut = false;
	}

	private void ResetAndPlayBridgeTweens()
	{

		MenuElementController.instance.ResetStrip();
		MenuElementController.instance.PlayStrip ();
		storyTitleItemTween.ResetToBeginning (); 
		storyTitleItemTween.PlayForward ();

		UIGridWindowTween.ResetToBeginning ();
		UIGridWindowTween.PlayForward ();

		controlPadTween.ResetToBeginning ();
		controlPadTween.PlayForward ();
	}
	
	void Start () 
	{
        // This component assigns the instance only in Start, not when it wakes.
        instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ShowIcons()
    {
        ShowBibleIcon();
    }

    public void ShowBibleIcon()
    {
        IconTweenController.instance.SetStage1();
    }


    public void ToggleBible()
    {
        bibleOut = !bibleOut;
        // The flag is flipped first, then the tween for the current position is toggled.
        AccordingBible().Toggle();
    }

    public void ShowBible()
    {
        if(!bibleOut)
        {
            Debug.Log("Enters");
            ToggleBible();
        }

        
    }

    public TweenPosition AccordingBible()
    {
         Debug.Log("AccordingBible == " + EvleNex.Overwatch.instance.currentPosition);

        // Any position other than "bridge" selects the small toggle.
        if (EvleNex.Overwatch.instance.currentPosition == "bridge")
        {
            return bibleLargeToggle;
        }
        else
        {
            return bibleSmallToggle;
        }
    }


    /**
	 * <summary>Block the menu to prevent the user from using it</summary>
	 */

    public void BlockingMenu( bool b)
    {
        // true closes the menu strip and false opens it again.
        if(b){
            MenuElementController.instance.CloseStrip();
        }
        else{
            MenuElementController.instance.OpenStrip();
        }
    }
}
