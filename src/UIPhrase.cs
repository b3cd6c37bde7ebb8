/*
 * Speech bubble that shows a phrase, colors its sprites and points its tail sprite toward a
 * speaker. It relies on a DrawWorldToGUI on the same object for world-to-screen conversions, and
 * lazily caches its label, typewriter and snap components. A non-white label color is moved once
 * into an inline color code, so the label's own tint can stay white. A click while a
 * TypewriterEffect is on the label ends the typing.
 */
using UnityEngine;

public class UIPhrase : MonoBehaviour
{
	public UISprite tail;
	[SerializeField]
	private UISprite border;
	public Vector2 defaultTailPos;
	public float defaultRotation;

	public UISprite Border
	{
		get { return border; }
	}

	TypewriterEffect typewriter;
	public TypewriterEffect Typewriter
	{
		get 
		{
			if (Label == null)
				return null;
			if(typewriter == null)
			{
				// Cache component because it's slow.
				typewriter = Label.gameObject.GetComponent<TypewriterEffect>();
			}
			return typewriter;
		}
	}

	// Flags phrase as usable
	public bool IsReady
	{
		get
		{
			// Ready only when the label has no TypewriterEffect, or when there is no label at all.
			return Typewriter == null;
		}
	}

	UILabel label;
	public UILabel Label
	{
		get
		{
			if(label == null)
				label = GetComponentInChildren<UILabel>();
			return label;
		}
	}
	
	DrawWorldToGUI snap;
	public DrawWorldToGUI Snap
	{
		get
		{
			if(snap == null)
				snap = GetComponent<DrawWorldToGUI>();
			return snap;
		}
	}

	Transform tailTarget;
	string textColor = string.Empty;
	public void SetPhrase(string phrase, Transform tailTarget, Color color)
	{
		// Split command color from text if there is a command color
		if(Label.supportEncoding)
		{
			// On the first call with a non-white label color, that color is encoded into textColor
			// and the label is reset to white; later calls reuse the stored code.
			if(textColor == string.Empty && Label.color != Color.white)
			{
				textColor = NGUIText.EncodeColor(Label.color);
				Label.color = Color.white;
			}
			
			// Empty phrases get no color prefix.
			if(textColor != string.Empty && phrase != string.Empty)
			{
				Label.text = "[" + textColor + "]" + phrase;
			}
			else
			{
				Label.text = phrase;
			}
		}
		else
		{
			Label.text = phrase;
		}

		// A null tailTarget makes UpdateTail fall back to the snap's world target.
		this.tailTarget = tailTarget;
		
		UpdateTail();
		// Old ugly hack to color the border
		foreach (UISprite widget in GetComponentsInChildren<UISprite>())
		{
			// Includes the tail, the border and any other UISprite on this object or below it.
			widget.color = color;
		}
	}
	
	/// <summary>
	/// Restores defaultTailPos and defaultRotation; UpdateTail overwrites both.
	/// </summary>
	public void ResetTailPosition()
	{
		tail.transform.localPosition = new Vector3(defaultTailPos.x, defaultTailPos.y);
		tail.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, defaultRotation));
	}
	
	private void UpdateTail()
	{
		if(tail != null)
		{
			Vector3 screenPosOfTarget;
			if(tailTarget != null)
			{
				// Aims at a point one unit above tailTarget's position.
				screenPosOfTarget = Snap.GetScreenPosOfTarget(tailTarget, Vector3.up);
			}
			else if (!Snap.GetWorldTargetScreenPos(out screenPosOfTarget))
			{
				// The tail is left unchanged until the snap has a chosen camera and a target.
				return;
			}
			
			Vector3 screenPosOfDialog = UICamera.mainCamera.WorldToScreenPoint(tail.transform.position);

			Vector3 relativePos = screenPosOfDialog - screenPosOfTarget;
			// Half the tail width is added to the x difference before a side is chosen.
			relativePos.x += tail.width / 2;

			// Mirrors defaultTailPos into one of four corners: a negative x difference uses the
			// negated x, and a y difference at or below zero uses the negated y. Example: a dialog
			// to the right of and below the target gives (x, -y).
			if (relativePos.x < 0)
			{
				if (relativePos.y <= 0)
				{
					tail.transform.localPosition = new Vector3(-defaultTailPos.x, -defaultTailPos.y);
				}
				else
				{
					tail.transform.localPosition = new Vector3(-defaultTailPos.x, defaultTailPos.y);
				}
			}
			else
			{
				if (relativePos.y <= 0)
				{
					tail.transform.localPosition = new Vector3(defaultTailPos.x, -defaultTailPos.y);
				}
				else
				{
					tail.transform.localPosition = new Vector3(defaultTailPos.x, defaultTailPos.y);
				}
			}

			// Measured again after the move, so the angle is taken from the tail's new position.
			screenPosOfDialog = UICamera.mainCamera.WorldToScreenPoint(tail.transform.position);
			relativePos = screenPosOfTarget - screenPosOfDialog;

			// Vector2.Angle is unsigned (0 to 180), so the sign is restored from y, giving a z
			// rotation in -180..180 that points the tail at the target.
			Vector3 eulerAngles = new Vector3(0, 0, Vector2.Angle(Vector2.right, relativePos));
			if (relativePos.y < 0)
			{
				eulerAngles.z = -Vector2.Angle(Vector2.right, relativePos);
			}

			tail.transform.localRotation = Quaternion.Euler(eulerAngles);
		}
	}
	
	void OnClick()
	{
		if(!IsReady)
			Typewriter.End();
	}
}
