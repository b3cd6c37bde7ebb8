/*
 * Reveals quest task rows one at a time, 0.1 seconds apart, through a coroutine, and shows none
 * for a completed quest. Main quests list the current task's descriptions and side quests list the
 * quest's conditions; both stop at the number of task rows.
 */
using System.Collections;
using System.Collections.Generic;
using QuestSystem;
using UnityEngine;

public class UIQuestTaskManager : MonoBehaviour
{
	public List<UIQuestTask> tasks;

	public void Populate(Quest quest)
	{
		StartCoroutine(PopulateCR(quest));
	}

	IEnumerator PopulateCR(Quest quest)
	{
		if (quest.IsCompleted)
		{
			yield break;
		}

		if (quest.QuestType == QuestType.MAIN)
		{
			bool setActiveTask = false;
			var descriptions = quest.CurrentTask.Descriptions;
			for (int i = 0; i < descriptions.Count && i < tasks.Count; i++)
			{
				yield return new WaitForSeconds(0.1f);
				tasks[i].gameObject.SetActive(true);
				tasks[i].Populate(descriptions[i]);
				// Only the first incomplete description gets every condition's append text, each
				// added after a space.
				if (!setActiveTask && !descriptions[i].IsComplete)
				{
					setActiveTask = true;
					foreach (var cond in quest.CurrentTask.conditions)
					{
						tasks[i].AppendTextToDescription(" " + cond.GetAppendText());
					}
				}
			}
		}

		else if (quest.QuestType == QuestType.SIDE)
		{
			for (int i = 0; i < quest.conditions.Count && i < tasks.Count; i++)
			{
				yield return new WaitForSeconds(0.1f);
				tasks[i].gameObject.SetActive(true);
				tasks[i].Populate(quest.conditions[i]);
			}
		}
	}
}
