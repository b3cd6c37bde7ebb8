/*
 * Writes quest description text into a label, falls back to the first child label, and does
 * nothing if no label exists.
 */
using UnityEngine;

public class UIQuestDescriptionManager : MonoBehaviour {
	
	[SerializeField]
	UILabel descriptionLabel;

	public void Populate(string description)
	{
		if (descriptionLabel == null) {
			descriptionLabel = GetComponentInChildren<UILabel>();
		}
		if (descriptionLabel == null) {
			return;
		}

		descriptionLabel.text = description;
	}

}
