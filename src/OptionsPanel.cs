/// <summary>
/// The options panel of the login screen (also PanelType.Options). Its contents are the prefab's
/// own widgets (resolution, audio); the panel itself only shows and hides as every UIGamePanel.
/// </summary>
public class OptionsPanel : UIGamePanel
{
}
