/// <summary>
/// The options panel of the login screen (also PanelType.Options). Its contents are the prefab's
/// own widgets (resolution, quality, the server choice in game); the sound slider sets the volume
/// of the panel's sound groups.
/// </summary>
public class OptionsPanel : UIGamePanel
{
    public UISlider soundVolume;
    public string[] soundGroups = new string[0];

    public void OnSoundVolumeChange()
    {
        foreach (string soundGroup in soundGroups)
        {
            AR_AudioManager.Instance.ChangeVolumeOfSound(soundGroup, soundVolume.value);
        }
    }
}
