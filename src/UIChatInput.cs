/*
 * Each selection change toggles the controller's slide tween before normal input handling.
 */
using UnityEngine;

public class UIChatInput : UIInput 
{
	public UIChatController chatController;

	protected override void OnSelect(bool isSelected)
	{
		chatController.Toggle();
		base.OnSelect(isSelected);
	}
}
