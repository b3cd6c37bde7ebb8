using UnityEngine;

/// <summary>
/// Font warm-up: puts a set of characters on its label so that the font has them ready before
/// they are first needed on screen.
/// </summary>
public class RequestChars : MonoBehaviour
{
	[SerializeField]
	private string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789.,:;!?'\"-()%";

	public void Request()
	{
		UILabel label = GetComponent<UILabel>();
		if (label)
		{
			label.text = characters;
		}
	}
}
