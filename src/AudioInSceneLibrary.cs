/*
 * Returns the inspector-set sound-group names as the field's own list, not a copy.
 */
using System.Collections.Generic;

public class AudioInSceneLibrary : InSceneAudio
{
	public List<string> soundGroupNames = new List<string>();

	public override List<string> GetSoundGroupNames()
	{
		return this.soundGroupNames;
	}
}
