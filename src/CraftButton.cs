/*
 * Wraps a UIButton that starts disabled; SetEnabled works only after Start has cached the button.
 */
using UnityEngine;

public class CraftButton : MonoBehaviour
{
	protected UIButton Button;

	public UICraftingPanel CraftingPanel;

	public bool IsEnabled;

	private void Start ()
	{

		Button = GetComponent<UIButton> ();

		SetEnabled (false);

	}

	public void SetEnabled (bool enabled)
	{
		Button.isEnabled = enabled;
	}

	private void OnClick ()
	{
	}
}
