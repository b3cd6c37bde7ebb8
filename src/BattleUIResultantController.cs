using UnityEngine;

/// <summary>
/// The word that pops out beside a health bar when a status effect takes hold (or a charge is
/// gained): it slides out to one side, stays a moment and is hidden again.
/// </summary>
public class BattleUIResultantController : MonoBehaviour
{
	public enum TweenDirection
	{
		Left,
		Right
	}

	public UILabel resultLabel;
	public UISprite resultIcon;
	public TweenPosition slideTween;
	public float slideDistance = 60f;
	public float showTime = 1.5f;

	/// <summary>
	/// Shows the effect's name (and its icon, named after the type); allies' effects slide right.
	/// </summary>
	public void ShowResult(Battle.StatusEffectType type)
	{
		if (resultLabel) resultLabel.text = type.ToString();
		if (resultIcon) resultIcon.spriteName = type.ToString();

		ShowWithoutSettingType(TweenDirection.Right);
	}

	/// <summary>
	/// Shows what is already on the label and icon.
	/// </summary>
	public void ShowWithoutSettingType(TweenDirection direction)
	{
		gameObject.SetActive(true);

		if (slideTween)
		{
			slideTween.from = Vector3.zero;
			slideTween.to = new Vector3(direction == TweenDirection.Right ? slideDistance : -slideDistance, 0f, 0f);
			slideTween.ResetToBeginning();
			slideTween.PlayForward();
		}

		CancelInvoke("HideResult");
		Invoke("HideResult", showTime);
	}

	private void HideResult()
	{
		gameObject.SetActive(false);
	}
}
