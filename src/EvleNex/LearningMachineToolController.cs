/*
 * Shows one learning tool for an activity. Populate picks the tool icon from the activity's tool
 * type and, for the Bible reader, parses the activity's Bible chapter list; OpenTool and
 * ReturnTool then show the matching game panel and hand those chapters to it. Start gives the
 * decorative dial tween a random duration, range, delay and direction, so dials on several tools
 * do not move in step.
 */
using Item;
using UnityEngine;


namespace EvleNex
{
	public class LearningMachineToolController : MonoBehaviour
	{
		public UISprite icon;

		public TweenRotation spinnyDialTween;

		private ToolType toolType;
		private int[] bibleChapters;

		// Use this for initialization
		void Start ()
		{
			if(spinnyDialTween != null)
			{
				// Adds 0 to 1 s to the duration and shifts each end by a whole number of degrees
				// from -50 to 49.
				spinnyDialTween.duration += Random.Range(0.0f, 1.0f);

				spinnyDialTween.from.z += Random.Range(-50, 50);
				spinnyDialTween.to.z += Random.Range(-50, 50);

				spinnyDialTween.delay = Random.Range(0.0f, 0.5f);
				// The dial is placed at its from angle so the first play does not jump.
				spinnyDialTween.transform.rotation = Quaternion.Euler(0.0f, 0.0f, spinnyDialTween.from.z);

				if(Random.value > 0.5f)
				{
					spinnyDialTween.PlayForward();
				}
				else
				{
					spinnyDialTween.PlayReverse();
				}
			}
		}

		public void Populate(ActivityDefinition activity)
		{
			toolType = activity.ToolType;

			SetIcon();

			SetToolInfo(activity);
		}

		private void SetIcon()
		{
			if(icon != null)
			{
				switch(toolType)
				{
				case ToolType.BibleReader:
					icon.spriteName = "UI_LM_SideIconBible";
					break;
				case ToolType.PostmansJournal:
					icon.spriteName = "UI_LM_SideIconPostmanJournal";
					break;
				case ToolType.CallToAction:
					icon.spriteName = "UI_LM_IconMission";
					break;
				}
			}
		}

		private void SetToolInfo(ActivityDefinition activity)
		{
			switch(toolType)
			{
			case ToolType.BibleReader:
				ComparisonEngineDefinition comparisonActivity = activity as ComparisonEngineDefinition;
				// Only a ComparisonEngineDefinition carries chapters; for anything else
				// bibleChapters stays null and the reader opens without a chapter list.
				if(comparisonActivity != null && !string.IsNullOrEmpty(comparisonActivity.BibleChapters))
				{
					// A list such as "3,4,5" gives chapters 3, 4 and 5; an entry that is not a
					// whole number makes int.Parse throw.
					string[] chapters = comparisonActivity.BibleChapters.Split(new char[]{','});
					
					bibleChapters = new int[chapters.Length];
					for(int i = 0; i < chapters.Length; i++)
					{
						bibleChapters[i] = int.Parse(chapters[i]);
					}
				}
				break;
			case ToolType.PostmansJournal:
				break;
			default:
				break;
			}
		}

		public void OpenTool()
		{
			switch(toolType)
			{
			case ToolType.BibleReader:
				BibleWindowController bibleTool = UIGamePanelManager.Instance.Show<BibleWindowController>(false);

				if(bibleChapters != null)
				{
					bibleTool.SetChapters(bibleChapters);
				}


				break;
			case ToolType.PostmansJournal:
				PostmansJournalController panel = UIGamePanelManager.Instance.Show<PostmansJournalController>(false);
				break;
			case ToolType.CallToAction:
				CallToActionPanel actionPanel = UIGamePanelManager.Instance.Show<CallToActionPanel>(false);
				break;
			}
		}
		

		/// <summary>
		/// Opens the Bible panel the same way OpenTool does and returns its object; every other
		/// tool type returns null.
		/// </summary>
		public GameObject ReturnTool()
		{
			switch(toolType)
			{
			case ToolType.BibleReader:
                    BibleWindowController bible = UIGamePanelManager.Instance.Show<BibleWindowController>(false);

				if(bibleChapters != null)
				{
					bible.SetChapters(bibleChapters);
				}

				return bible.gameObject;
			}

			return null;
		}
	}
}
