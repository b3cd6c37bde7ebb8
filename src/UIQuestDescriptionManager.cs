using UnityEngine;

public class UIQuestDescriptionManager : MonoBehaviour {
	
	UILabel descriptionLabel;

	public void Populate(string description)
	{
		if (descriptionLabel == null) {
			return;
		}

		descriptionLabel.text = description;
	}

}
