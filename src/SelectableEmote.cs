/*
 * Holds the current emote: the icon sprite is named from the key, and Emote sends the upper-cased
 * key as an "EMO:" chat message.
 */
using UnityEngine;

public class SelectableEmote : MonoBehaviour
{
	public UISprite emoteIcon;
	public string emote = "state";

	public void UpdateEmoteIcon(string key)
	{
		emoteIcon.spriteName = "UI_HUD_Emote_" + key;
		emote = key.ToUpper();
	}

	public void Emote()
	{
		GameCore.Instance.SendChat("EMO:" + emote);
	}
}
