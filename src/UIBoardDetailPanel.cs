using System;
using UnityEngine;

/// <summary>
/// The card a mission board opens for a pressed widget: the quest's title and description, and a
/// claim button that hands the widget back to the board. With every side quest slot taken the
/// claim button gives way to a "slots full" notice.
/// </summary>
public class UIBoardDetailPanel : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public GameObject claimButton;
	public GameObject slotsFullObject;

	private UIBoardWidget widget;
	private Action<UIBoardWidget> onClaim;

	public void Initialise(UIBoardWidget widget, Action<UIBoardWidget> onClaim, bool claimBlocked)
	{
		this.widget = widget;
		this.onClaim = onClaim;

		titleLabel.text = widget.Quest.name;
		if (descriptionLabel)
		{
			descriptionLabel.text = widget.Quest.Description;
		}

		claimButton.SetActive(!claimBlocked);
		if (slotsFullObject)
		{
			slotsFullObject.SetActive(claimBlocked);
		}
	}

	public void OnClaimButtonPress()
	{
		// The board checks the slots again at claim time, so a blocked panel claims nothing.
		if (onClaim != null && widget != null)
		{
			onClaim(widget);
		}
		Close();
	}

	public void OnCloseButtonPress()
	{
		Close();
	}

	void Close()
	{
		NGUITools.Destroy(gameObject);
	}
}
