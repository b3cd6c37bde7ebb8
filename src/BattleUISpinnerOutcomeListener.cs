using Battle;
using UnityEngine;

/// <summary>
/// Shows where the spinner's hand stopped: the outcome's name (Normal, Special, Miss) on the
/// outcome label, in the wedge's colour, for a moment.
/// </summary>
public class BattleUISpinnerOutcomeListener : MonoBehaviour
{
	public UILabel outcomeLabel;
	public UITweener showTween;
	public float showTime = 1f;

	public void ShowOutcome(WedgeController wedge)
	{
		if (wedge == null || outcomeLabel == null) return;

		outcomeLabel.text = OutcomeName(wedge.ActionType);
		UISprite wedgeBackground = wedge.GetComponentInChildren<UISprite>();
		if (wedgeBackground) outcomeLabel.color = wedgeBackground.color;
		outcomeLabel.gameObject.SetActive(true);

		if (showTween)
		{
			showTween.ResetToBeginning();
			showTween.PlayForward();
		}

		CancelInvoke("HideOutcome");
		Invoke("HideOutcome", showTime);
	}

	private static string OutcomeName(string actionType)
	{
		switch (actionType)
		{
			case SpinnerMoveDefn.NormalActionType:
				return "Normal";
			case SpinnerMoveDefn.SpecialActionType:
				return "Special";
			case SpinnerMoveDefn.MissActionType:
				return "Miss";
			default:
				return string.Empty;
		}
	}

	private void HideOutcome()
	{
		outcomeLabel.gameObject.SetActive(false);
	}
}
