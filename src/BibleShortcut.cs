/*
 * On click, fetches the Bible reader tool from the learning machine's tool table and asks its
 * window to show chapter number, highlighting verses verseStart through verseEnd.
 */
using UnityEngine;

public class BibleShortcut : MonoBehaviour
{
	public EvleNex.LearningMachineToolController bibleController;
	public int number;
	public int verseStart = 3;
	public int verseEnd = 4;

	void Update(){
	
	}
	void OnClick(){
		GameObject pf = EvleNex.LearningMachineController.Instance.LearningMachineTools
			[EvleNex.ToolType.BibleReader].ReturnTool();
		EvleNex.BibleWindowController bibleController = pf.GetComponent<EvleNex.BibleWindowController>();
		bibleController.GotoChapter( this.number, verseStart, verseEnd);

	}
}
