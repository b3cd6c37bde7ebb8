/*
 * On click, shows the panel mapped from panelType as non-modal instead of toggling it.
 */
using UnityEngine;

public class ShowNonModalGamePanel : MonoBehaviour
{
	public PanelType panelType;

	private void OnClick()
	{
		UIGamePanelManager.Instance.Show(panelType.ToType(), false);
	}
}
