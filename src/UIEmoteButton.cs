/*
 * Emote button with a pop-up menu driven by Animator bools. Releasing the button opens the menu,
 * or, when it is already open, closes it and resends the current emote. Picking one of the four
 * emotes closes the menu, makes that emote the central one and sends it. Any left mouse press seen
 * in Update closes an open menu and stops the next release from reopening it.
 */
using UnityEngine;

public class UIEmoteButton : MonoBehaviour {
	
	public Animator anim;

	public SelectableEmote centralEmote;
	string currentEmoteKey;
	//Hash 
	private static int nameHash = Animator.StringToHash("EmoteControllerIdle");

	bool menuShowing = false;
	bool allowMenuShow = true;

	public void ShowEmoteMenu()
	{
		// The bools are always set as an opposite pair, so show and hide are never both true.
		anim.SetBool("HideMenu", false);
		anim.SetBool("ShowMenu", true);
		menuShowing = true;
		AR_AudioManager.Instance.PlayUIAudio("Emote");
	}

	public void HideEmoteMenu()
	{
		anim.SetBool("HideMenu", true);
		anim.SetBool("ShowMenu", false);
		// The sound plays only when the menu was actually open.
		if(menuShowing)
		{
			AR_AudioManager.Instance.PlayUIAudio("Emote");
		}
		menuShowing = false;
	}

	public void WaveSelected()
	{
		HideEmoteMenu();
		centralEmote.UpdateEmoteIcon("Wave");
		centralEmote.Emote();
	}

	public void BeckonSelected()
	{
		HideEmoteMenu();
		centralEmote.UpdateEmoteIcon("Beckon");
		centralEmote.Emote();

	}

	public void ShrugSelected()
	{
		HideEmoteMenu();
		centralEmote.UpdateEmoteIcon("Shrug");
		centralEmote.Emote();

	}

	public void DanceSelected()
	{
		HideEmoteMenu();
		centralEmote.UpdateEmoteIcon("Dance");
		centralEmote.Emote();

	}

	public void OnPress(bool isPressed)
	{
		if(isPressed) return;
		if(!menuShowing && allowMenuShow)
		{
			ShowEmoteMenu();
		}
		else if(menuShowing)
		{
			HideEmoteMenu();
			centralEmote.Emote();
		}
	}

	void Update()
	{
		if(Input.GetMouseButtonDown(0)) 
		{
			// Records whether this press began with the menu closed, for OnPress to read on
			// release.
			allowMenuShow = !menuShowing;
			if(menuShowing)
			{
				HideEmoteMenu();
			}
		}
	}

}
