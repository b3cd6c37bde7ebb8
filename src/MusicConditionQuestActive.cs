/*
 * Plays its playlist while a given quest, or a given unfinished task of that quest, is active.
 * After the quest manager is ready it checks the active quests once. It then follows quest start
 * and drop events, plus task start and completion events when a taskKey is set. With an empty
 * questKey it subscribes to nothing and never marks itself initialised.
 */
using System.Collections;
using System.Collections.Generic;
using QuestSystem;
using UnityEngine;

/// <summary>
/// Music condition that triggers when it matches an active questKey, and optionally the taskKey.
/// </summary>
public class MusicConditionQuestActive : MusicCondition {
	public string questKey = string.Empty;
	public string taskKey = string.Empty;

	protected override void Initialise() {
		StartCoroutine(WaitForQuests());
	}

	private IEnumerator WaitForQuests() {
		while (!QuestManager.Instance.Ready) {
			yield return 0;
		}

		if (questKey != string.Empty) {
			for (int i = 0; i < QuestManager.Instance.activeQuests.Count; i++) {
				Quest quest = QuestManager.Instance.activeQuests[i];
				if (questKey == quest.key) {
					// Without a taskKey, the quest being active is enough.
					if (taskKey == string.Empty) {
						TriggerConditionMet();
					}
					else {
						for (int j = 0; j < quest.userTasks.Count; j++) {
							QuestTask task = quest.userTasks[j];
							if (task.key == taskKey) {
								// A task that is already completed does not trigger. The break
								// stops at the first task with that key either way.
								if (!task.IsCompleted) {
									TriggerConditionMet();
								}
								break;
							}
						}
					}
					break;
				}
			}
			
			QuestManager.Instance.onQuestStart += QuestStarted;
			QuestManager.Instance.onQuestDrop += QuestDropped;
			if (taskKey != string.Empty) {
				QuestManager.Instance.onQuestTaskStart += TaskStarted;
				QuestManager.Instance.onQuestTaskComplete += TaskCompleted;
			}
			
			base.Initialise();
		}
	}

	private void QuestStarted(Quest quest) {
		// With a taskKey set, a quest start alone does not trigger, because TaskStarted handles
		// that case.
		if (questKey == quest.key && taskKey == string.Empty) {
			TriggerConditionMet();
		}
	}
	
	private void QuestDropped(Quest quest) {
		if (questKey == quest.key) {
			// Dropping the quest fails the condition whether or not a taskKey is set.
			TriggerConditionFail();
		}
	}
	
	private void TaskStarted(Quest quest, QuestTask task) {
		if (questKey == quest.QuestKey && taskKey == task.key) {
			TriggerConditionMet();
		}
	}
	
	private void TaskCompleted(Quest quest, QuestTask task) {
		if (questKey == quest.QuestKey && taskKey == task.key) {
			// The fail is delayed one frame by the coroutine below rather than called directly.
			StartCoroutine(TaskCompletedCoroutine());
		}
	}

	private IEnumerator TaskCompletedCoroutine() {
		// wait for one frame in case the quest was completed.
		yield return 0;
		
		TriggerConditionFail();
	}

	private void OnDestroy() {
		if (QuestManager.IsCreated) {
			QuestManager.Instance.onQuestStart -= QuestStarted;
			QuestManager.Instance.onQuestDrop -= QuestDropped;
			if (taskKey != string.Empty) {
				QuestManager.Instance.onQuestTaskStart -= TaskStarted;
				QuestManager.Instance.onQuestTaskComplete -= TaskCompleted;
			}
		}
	}
}
