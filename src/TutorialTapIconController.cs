/*
 * Animates a tutorial tap or click icon as an NGUI sprite flipbook. Start collects six frame-name
 * lists from the atlas by prefix. The namePrefix getter picks one list from touch versus mouse
 * input, performPrimary and singleClick, and ReassignSpriteList points mSpriteNames at it. Update
 * steps frames at mFPS: looping plays forward, holds the last frame and restarts. Non-looping
 * plays forward and holds, or in reverse steps back and hides at frame 0. Press runs the
 * single-tap sequence forward, and Release sets reverse so it plays back and hides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/UI/Sprite Animation"), ExecuteInEditMode]
public class TutorialTapIconController : MonoBehaviour
{
	private const string fingerPrefix = "UI_HUD_Tutorial_FingerMultiTap";

	private const string fingerTapPrefix = "UI_HUD_Tutorial_FingerSingleTap";

	private const string fingerTapHoldPrefix = "UI_HUD_Tutorial_FingerTapHold";

	private const string mousePrefix = "UI_HUD_Tutorial_MouseMultiTapLeft";

	private const string mouseSingleClickPrefix = "UI_HUD_Tutorial_MouseSingleTapLeft";

	private const string mousePrefixSecondary = "UI_HUD_Tutorial_MouseSingleTapRight";

	private const float craftingTweenDuration = 3f;

	private const float explorableTweenDuration = 3f;

	public int mFPS = 30;

	public UISprite mSprite;

	private float mDelta;

	private bool mLoop;

	private int mIndex;

	private bool mActive = true;

	public bool singleClick;

	public List<string> fingerPrefixList;

	public List<string> fingerPrefixTapList;

	public List<string> fingerPrefixTapHoldList;

	public List<string> mousePrefixList;

	public List<string> mouseSingleClickPrefixList;

	public List<string> mousePrefixSecondaryList;

	public Vector3 directCenter = new Vector3(28f, -28f);

	public Vector3 offsetAmount = new Vector3(28f, 28f);

	private bool _offsetIcon;

	private List<string> mSpriteNames = new List<string>();

	private string mNamePrefix = string.Empty;

	public TweenPosition tweenPosition;

	[SerializeField]
	private GameObject[] visibleChildren;

	public bool reverse;

	private bool _performPrimary = true;

	/// <summary>
	/// This is how long, in accumulated deltaTime, a looping animation holds its last frame before
	/// restarting.
	/// </summary>
	private float delayTime = 0.6f;

	private float currentTime;

	private static Dictionary<string, int> acl;

	private static string nullSprite = "null";

	public bool performPrimary
	{
		get
		{
			return this._performPrimary;
		}
		set
		{
			// Only a real change rebuilds the list and rewinds the tween and frames.
			if (this._performPrimary != value)
			{
				this._performPrimary = value;
				this.ReassignSpriteList();
				this.Reset();
				Debug.Log("Calling change");
			}
		}
	}

	private int Index
	{
		get
		{
			return this.mIndex;
		}
		set
		{
			this.mIndex = value;
		}
	}

	public int frames
	{
		get
		{
			return this.mSpriteNames.Count;
		}
	}

	public int framesPerSecond
	{
		get
		{
			return this.mFPS;
		}
		set
		{
			this.mFPS = value;
		}
	}

	private void Start()
	{
		// Each list is built once here. The prefixes contain no digits, so frame order comes from
		// the numbers in the rest of each name.
		this.fingerPrefixList = this.BuildSpriteList("UI_HUD_Tutorial_FingerMultiTap");
		this.fingerPrefixTapList = this.BuildSpriteList("UI_HUD_Tutorial_FingerSingleTap");
		this.fingerPrefixTapHoldList = this.BuildSpriteList("UI_HUD_Tutorial_FingerTapHold");
		this.mousePrefixList = this.BuildSpriteList("UI_HUD_Tutorial_MouseMultiTapLeft");
		this.mouseSingleClickPrefixList = this.BuildSpriteList("UI_HUD_Tutorial_MouseSingleTapLeft");
		this.mousePrefixSecondaryList = this.BuildSpriteList("UI_HUD_Tutorial_MouseSingleTapRight");
		this.ReassignSpriteList();
		// Overwriting the prefix that ReassignSpriteList just stored makes the next namePrefix
		// read see a change and reassign again.
		this.mNamePrefix = TutorialTapIconController.nullSprite;
	}

	public bool offsetIcon
	{
		set
		{
			this._offsetIcon = value;
			// True moves the icon to directCenter and false moves it to offsetAmount; both set the
			// tween duration to 3 s.
			if (this._offsetIcon)
			{
				base.transform.localPosition = this.directCenter;
				this.tweenPosition.duration = 3f;
			}
			else
			{
				base.transform.localPosition = this.offsetAmount;
				this.tweenPosition.duration = 3f;
			}
		}
	}

	public string namePrefix
	{
		get
		{
			string text;
			if (Utils.IsTouch)
			{
				if (this.performPrimary)
				{
					if (this.singleClick)
					{
						text = "UI_HUD_Tutorial_FingerSingleTap";
					}
					else
					{
						text = "UI_HUD_Tutorial_FingerMultiTap";
					}
				}
				else
				{
					text = "UI_HUD_Tutorial_FingerTapHold";
				}
			}
			else if (this.performPrimary)
			{
				if (!this.singleClick)
				{
					text = "UI_HUD_Tutorial_MouseMultiTapLeft";
				}
				else
				{
					text = "UI_HUD_Tutorial_MouseSingleTapLeft";
				}
			}
			else
			{
				text = "UI_HUD_Tutorial_MouseSingleTapRight";
			}
			// ReassignSpriteList reads namePrefix again. Because mNamePrefix is updated first,
			// that nested read sees no change, so the recursion stops after one level.
			if (this.mNamePrefix != text)
			{
				this.mNamePrefix = text;
				this.ReassignSpriteList();
			}
			TutorialLog.UpdateLog(string.Concat(new string[]
			{
				"Setting name prefix ",
				this.mNamePrefix,
				" vs outcome; // ",
				text
			}));
			return text;
		}
	}

	public bool loop
	{
		get
		{
			return this.mLoop;
		}
		set
		{
			if (this.mLoop != value)
			{
				TutorialLog.UpdateLog("loop ");
				// Looping implies multi-tap and non-looping implies single-tap, so singleClick is
				// set to the opposite of value before the list is reassigned.
				this.singleClick = !value;
				this.mLoop = value;
				this.ReassignSpriteList();
				this.Reset();
			}
		}
	}

	public bool isPlaying
	{
		get
		{
			return this.mActive;
		}
	}

	private void Update()
	{
		// Frames advance only in play mode and use RealTime.deltaTime rather than the scaled frame
		// time.
		if (Application.isPlaying && this.mFPS > 0f)
		{
			this.mDelta += RealTime.deltaTime;
			// At the default 30 FPS one frame lasts about 0.033 s. At most one frame is consumed
			// per Update, and any extra time carries over.
			float frameInterval = 1f / this.mFPS;
			if (frameInterval < this.mDelta)
			{
				this.mDelta = ((frameInterval <= 0f) ? 0f : (this.mDelta - frameInterval));
				if (this.loop)
				{
					this.MakeVisible(true);
					// Past the last frame, the icon holds that frame. currentTime gains one
					// deltaTime per animation tick, not per Update, and after it passes delayTime
					// (0.6) the index wraps to 0.
					if (++this.mIndex >= this.mSpriteNames.Count)
					{
						this.mSprite.spriteName = this.mSpriteNames[this.mSpriteNames.Count - 1];
						this.currentTime += Time.deltaTime;
						if (this.currentTime > this.delayTime)
						{
							this.currentTime = 0f;
							this.mIndex = 0;
							this.mActive = this.loop;
							this.mSprite.enabled = this.loop;
						}
						// Returning here skips the indexing below, where mIndex would be out of
						// range.
						return;
					}
				}
				else
				{
					this.currentTime = 0f;
					if (this.reverse)
					{
						this.mIndex--;
						// Reverse play stops at frame 0 and hides the icon and its
						// visibleChildren.
						if (this.mIndex <= 0)
						{
							this.mIndex = 0;
							this.MakeVisible(false);
						}
						else
						{
							this.MakeVisible(true);
						}
					}
					else
					{
						this.MakeVisible(true);
						this.mIndex++;
						if (this.mIndex >= this.mSpriteNames.Count)
						{
							// Forward non-looping play holds the last frame.
							this.mIndex = this.mSpriteNames.Count - 1;
						}
					}
				}
				this.mSprite.spriteName = this.mSpriteNames[this.mIndex];
				this.mSprite.MakePixelPerfect();
			}
		}
	}

	private void MakeVisible(bool visible)
	{
		if (visible)
		{
			// Uses this object's own UISprite and hides it with a clear tint rather than disabling
			// it. It also toggles every visibleChildren entry to match.
			base.GetComponent<UISprite>().color = Color.white;
			for (int i = 0; i < this.visibleChildren.Length; i++)
			{
				this.visibleChildren[i].SetActive(true);
			}
		}
		else
		{
			base.GetComponent<UISprite>().color = Color.clear;
			for (int j = 0; j < this.visibleChildren.Length; j++)
			{
				this.visibleChildren[j].SetActive(false);
			}
		}
	}

	public void ReassignSpriteList()
	{
		// Reading namePrefix may call back into this method once (see its getter). Each of the six
		// prefixes it can return maps to its own list.
		string namePrefix = this.namePrefix;
		if (namePrefix != null)
		{
			if (namePrefix == "UI_HUD_Tutorial_FingerMultiTap")
			{
				this.mSpriteNames = this.fingerPrefixList;
				return;
			}
			if (namePrefix == "UI_HUD_Tutorial_FingerSingleTap")
			{
				this.mSpriteNames = this.fingerPrefixTapList;
				return;
			}
			if (namePrefix == "UI_HUD_Tutorial_FingerTapHold")
			{
				this.mSpriteNames = this.fingerPrefixTapHoldList;
				return;
			}
			if (namePrefix == "UI_HUD_Tutorial_MouseSingleTapLeft")
			{
				this.mSpriteNames = this.mouseSingleClickPrefixList;
				return;
			}
			if (namePrefix == "UI_HUD_Tutorial_MouseMultiTapLeft")
			{
				this.mSpriteNames = this.mousePrefixList;
				return;
			}
			if (!(namePrefix == "UI_HUD_Tutorial_MouseSingleTapRight"))
			{
				return;
			}
			this.mSpriteNames = this.mousePrefixSecondaryList;
		}
	}

	private List<string> BuildSpriteList(string namePrefix)
	{
		List<string> list = new List<string>();
		List<UISpriteData> spriteList = this.mSprite.atlas.spriteList;
		int count = spriteList.Count;
		for (int i = 0; i < count; i++)
		{
			UISpriteData uISpriteData = spriteList[i];
			// An empty prefix takes every sprite in the atlas.
			if (string.IsNullOrEmpty(namePrefix) || uISpriteData.name.StartsWith(namePrefix))
			{
				list.Add(uISpriteData.name);
			}
		}
		// Sorting by number puts frame 2 before frame 10, which plain string order would not.
		list.Sort((string a, string b) => TutorialTapIconController.CompareFunc(a, b));
		return list;
	}

	private static int CompareFunc(string a, string b)
	{
		// All the digits in a name are joined into one number, so a name ending in _12 gives 12. A
		// name with no digits makes int.Parse throw FormatException.
		int numberA = int.Parse(System.Text.RegularExpressions.Regex.Replace(a, "[^0-9]", string.Empty));
		int numberB = int.Parse(System.Text.RegularExpressions.Regex.Replace(b, "[^0-9]", string.Empty));
		if (numberA < numberB)
		{
			return -1;
		}
		if (numberB < numberA)
		{
			return 1;
		}
		return 0;
	}

	public void Press()
	{
		TutorialLog.UpdateLog("Press.");
		// SetupSingleClick(false) sets loop to false through its setter, which may reassign the
		// list and reset. The list chosen below then replaces whatever that picked.
		this.SetupSingleClick(false);
		this.singleClick = true;
		if (Utils.IsTouch)
		{
			this.mSpriteNames = this.fingerPrefixTapList;
		}
		else
		{
			this.mSpriteNames = this.mouseSingleClickPrefixList;
		}
		// Starting at frame 0 with loop and reverse off, Update plays the press forward and holds
		// its last frame.
		this.mIndex = 0;
		this.CheckSprite();
	}

	public void Release()
	{
		TutorialLog.UpdateLog("Release.");
		// If loop is already false, the list and frame index are kept. Update then runs the press
		// sequence backward from where it stopped and hides it at frame 0.
		this.SetupSingleClick(true);
		this.CheckSprite();
	}

	private void SetupSingleClick(bool reverse)
	{
		// Makes the sprite active and enabled before either direction plays.
		this.mSprite.enabled = (this.mActive = true);
		if (reverse)
		{
			TutorialLog.UpdateLog("Calling reverse. Loop value: + " + this.loop);
			this.loop = false;
			this.singleClick = false;
			this.reverse = reverse;
			reverse = true;
		}
		else
		{
			this.loop = false;
			this.singleClick = true;
			this.reverse = false;
			TutorialLog.UpdateLog("Running forward");
		}
	}

	public void Reset()
	{
		// Rewinds the position tween, re-enables the sprite and shows frame 0.
		this.tweenPosition.ResetToBeginning();
		this.mSprite.enabled = true;
		this.mActive = true;
		this.ResetSpriteAnimOnly();
	}

	public void ResetSpriteAnimOnly()
	{
		this.mIndex = 0;
		this.CheckSprite();
	}

	private void CheckSprite()
	{
		// Skips when there is no sprite or no frames. mIndex must already be within the list.
		if (this.mSprite != null && this.mSpriteNames.Count > 0)
		{
			this.mSprite.spriteName = this.mSpriteNames[this.mIndex];
			this.mSprite.MakePixelPerfect();
		}
	}
}
