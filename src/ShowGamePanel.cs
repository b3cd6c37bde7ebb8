/*
 * Toggles the panel mapped from panelType, with the configured modality, when this object is
 * clicked or something is dropped on it.
 */
using UnityEngine;

public class ShowGamePanel : MonoBehaviour 
{
	public PanelType panelType;
	public bool modal = true;
	
	private void OnClick()
	{
		UIGamePanelManager.Instance.Toggle(panelType.ToType(), modal);
	}

	private void OnDrop()
	{
		UIGamePanelManager.Instance.Toggle(panelType.ToType(), modal);
	}
}
