/*
 * Handles one clickable dialog button. The owning UIDialog sets its index and text or quest icon,
 * and the button then calls back into that dialog's Next with its index. Clicks and drops are
 * ignored until a short wait after the button is set up has passed. This keeps one tap from both
 * revealing a phrase and choosing.
 */
using UnityEngine;
using QuestSystem;

public class UIChoice : MonoBehaviour
{
    public UIDialog dialog;
	public UILabel label;
	public UITexture labeltexture;
	public int ChoiceId;
	public bool forwardPressesToLocalPlayer = false;
	
	bool firstWait = true;
	float waitTime = 0.9f;
	float timeStarted;
	TweenScale[] scales;
	
	/// <summary>
	/// The first click that comes while the phrase is still typing only finishes the typewriter.
	/// The next click advances the dialog.
	/// </summary>
	void OnClick()
	{
		if (Time.time - timeStarted < waitTime)
			return;
		
        if (dialog && !dialog.IsReady)
            dialog.phrase.Typewriter.End();
        else
			Next();
		
		if (forwardPressesToLocalPlayer)
		{
			ExplorableRoomLogic.instance.localPlayer.FakeItemClick();
		}
    }
	
	/// <summary>
	/// Acts only when presses are forwarded and the local player accepts the fake drop. It is then
	/// handled exactly like a click.
	/// </summary>
	void OnDrop(GameObject go)
	{
		if (Time.time - timeStarted < waitTime)
			return;
		
		if (forwardPressesToLocalPlayer && ExplorableRoomLogic.instance.localPlayer.FakeDrop())
		{
			OnClick();
		}
	}

	void OnEnable()
	{
		scales = GetComponentsInChildren<TweenScale>();
	}
	
	// This fixes a bug for EDIT_MODE. If you exit play mode, objects are disabled.
	// NGUI at least, uses the scale as a way to store the state, and does not correctly save/restore it.
	// This is also probably true, of other tweens.
	void OnDisable()
	{
		if (scales != null)
		{
			for (int i = 0; i < scales.Length; ++i)
			{
				scales[i].transform.localScale = scales[i].from;
				scales[i].enabled = true;
				scales[i].ResetToBeginning();
			}
		}
	}

	/// <summary>
	/// The first call blocks input for 0.25 s and later calls for 0.15 s. For example, a call at
	/// time 10 ignores clicks until 10.25, and on later calls until 10.15.
	/// </summary>
	public void SetWaitTime()
    {
		timeStarted = Time.time;
		waitTime = firstWait ? 0.25f : 0.15f;
		firstWait = false;
	}

	public void SetID(int id)
	{
		ChoiceId = id;
	}

	public void SetLabel(string choice)
	{
		if (label == null)
		{
			Debug.LogError("UIChoice: No UILabel set!");
			return;
		}
		
		if (labeltexture)
		{
			labeltexture.gameObject.SetActive(false);
		}

		label.gameObject.SetActive(true);
		label.text = choice;
		
		timeStarted = Time.time;
		// Setting a label text restarts the block with a longer 0.7 s wait.
		waitTime = 0.7f;
    }

	public void SetQuestLabel(string questKey)
	{		
		if (labeltexture == null)
		{
			Debug.LogError("UIChoice: No UITexture set!");
			return;
		}
		
		if (label)
		{
			label.gameObject.SetActive(false);
		}
		
		labeltexture.gameObject.SetActive(true);
		
		// The quest icon is loaded through the bundle manager in a coroutine, so the texture
		// appears only once the download finishes.
		Bundles.BundleKey bundleKey = Quest.CreateIconBundleKey(questKey);
		StartCoroutine(Bundles.BundleManager.Instance.DownloadAndSetUITexture(labeltexture, bundleKey, true));
	}
	
	void Next()
	{
		dialog.Next( ChoiceId, true );
	}
}
