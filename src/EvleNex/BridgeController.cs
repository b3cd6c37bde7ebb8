using UnityEngine;

namespace EvleNex
{
	/// <summary>
	/// The bridge of the academy scene. Overwatch tells it which chapter was loaded; it shows the
	/// chapter's name on the header and keeps the chapter for the scene.
	/// </summary>
	public class BridgeController : MonoBehaviour
	{
		public static BridgeController Instance { get; private set; }

		public LearningMachineHeaderController header;

		public ChapterDefinition CurrentChapter { get; private set; }

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if(Instance == this)
			{
				Instance = null;
			}
		}

		public void SetChapter(ChapterDefinition chapter)
		{
			if(chapter == null) return;

			CurrentChapter = chapter;

			if(header != null)
			{
				header.Populate(chapter);
			}
		}
	}
}
