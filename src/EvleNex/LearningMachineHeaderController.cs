/*
 * Writes the chapter's displayable name in upper case to the title label, when a label is
 * assigned.
 */
using UnityEngine;

namespace EvleNex
{
	public class LearningMachineHeaderController : MonoBehaviour
	{
		public UILabel titleLabel;
		
		public void Populate(ChapterDefinition chapter)
		{
			if(titleLabel != null) titleLabel.text = chapter.DisplayableName.ToUpper();
		}
	}
}
