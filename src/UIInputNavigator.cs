using UnityEngine;

public class UIInputNavigator : MonoBehaviour {

	public int charLimit;
	public UILabel label;

	public UIInput nextInput;

	//check to see if the string matches the length for the box to navigate it out of the way
	public void navigate() {
		// Focus moves only at exactly charLimit characters.
		if (label.text.Length == charLimit)
		{
			nextInput.isSelected = true;
		}
	}

	
}
