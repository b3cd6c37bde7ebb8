/*
 * Times game, crafting and wardrobe sessions as well as main-quest and task durations, and reports
 * quest events and per-task activity rates. Awake creates the sessions and timers, subscribes to
 * quest and panel events, adds an ActivityTracker and starts a one-minute flush loop. StartSession
 * sets the user id that scopes the quest keys saved in PlayerPrefs, and those keys let quest
 * timers restart in a later session. Main quests start and end the timers and store or clear the
 * keys, while every quest type is logged.
 */
using System;
using System.Collections;
using QuestSystem;
using UnityEngine;

namespace Tracking
{
    public class ProgressionTracker : MonoBehaviour
    {
        private TrackableSession gameSession;

        private TrackableSession craftingSession;

        private TrackableSession wardrobeSession;

        private TrackableTimer questTimer;

        private TrackableTimer questTaskTimer;

        private ActivityTracker activity;

        private string userId;

        private string CurrentQuestKey
        {
            get
            {
                // Stored per user id. When nothing is saved for this user, the getter returns a
                // fixed default quest key rather than null.
                return PlayerPrefs.GetString("Tracking.ProgressionTracker.CurrentQuestKey." + this.userId, "MQ01_LukasTutorial");
            }
            set
            {
                PlayerPrefs.SetString("Tracking.ProgressionTracker.CurrentQuestKey." + this.userId, value);
            }
        }

        private string CurrentQuestTaskKey
        {
            get
            {
                // Defaults to null, which StartSession and EndSession read as no active task.
                return PlayerPrefs.GetString("Tracking.ProgressionTracker.CurrentQuestTaskKey." + this.userId, null);
            }
            set
            {
                PlayerPrefs.SetString("Tracking.ProgressionTracker.CurrentQuestTaskKey." + this.userId, value);
            }
        }

        private void Awake()
        {
            this.gameSession = new TrackableSession("Game");
            this.craftingSession = new TrackableSession("Crafting");
            this.wardrobeSession = new TrackableSession("Wardrobe");

            this.questTimer = new TrackableTimer("CurrentQuest");
            this.questTaskTimer = new TrackableTimer("CurrentTask");

            // These quest handlers are removed in OnDestroy. Panel handlers are attached through
            // OnCreate, so each panel manager created later also gets them.
            QuestManager.Instance.onQuestStart += HandleQuestStart;
            QuestManager.Instance.onQuestHandin += HandleQuestHandin;
            QuestManager.Instance.onQuestTaskStart += HandleQuestTaskStart;
            QuestManager.Instance.onQuestTaskComplete += HandleQuestTaskComplete;

            UIGamePanelManager.OnCreate.Subscribe(manager =>
            {
                manager.OnShow.Subscribe(HandlePanelShow);
                manager.OnHide.Subscribe(HandlePanelHide);
            });

            this.activity = this.gameObject.AddComponent<ActivityTracker>();
            // Flushes every 60 seconds for the life of this component.
            StartCoroutine(FlushActivity());
        }

        private void OnDestroy()
        {
            // These guards skip managers that no longer exist.
            if (QuestManager.IsCreated)
            {
                QuestManager.Instance.onQuestStart -= HandleQuestStart;
                QuestManager.Instance.onQuestHandin -= HandleQuestHandin;
                QuestManager.Instance.onQuestTaskStart -= HandleQuestTaskStart;
                QuestManager.Instance.onQuestTaskComplete -= HandleQuestTaskComplete;
            }

            if (UIGamePanelManager.Instance)
            {
                UIGamePanelManager.Instance.OnShow.Unsubscribe(HandlePanelShow);
                UIGamePanelManager.Instance.OnHide.Unsubscribe(HandlePanelHide);
            }
        }

        public void OnRoomChange(DateTime time, string serverRoomName)
        {
            // Any sessions in rooms other than the village have actually joined the current session.
            if (this.craftingSession.HasStarted)
            {
                this.craftingSession.End(time);
            }
            if (this.wardrobeSession.HasStarted)
            {
                this.wardrobeSession.End(time);
            }
        }

        public void OnActivity(ActivityType type)
        {
            this.activity.OnActivity(type);
        }

        public void StartSession(string userId, DateTime time)
        {
            this.userId = userId;
            // The user id must be set before the quest keys below are read, since it is part of
            // their PlayerPrefs keys.
            this.gameSession.Start(userId, time, true);
            // Restart the quest timers.
            string mainQuestKey = CurrentQuestKey;
            string mainQuestTaskKey = CurrentQuestTaskKey;
            if (mainQuestKey != null)
            {
                // Timers restart only for a quest or task saved from an earlier session.
                this.questTimer.Start(this.userId, time);
            }
            if (mainQuestTaskKey != null)
            {
                this.questTaskTimer.Start(this.userId, time);
                // This flush opens a new activity window for the saved task; on the tracker's
                // first flush nothing is logged.
                this.activity.Flush(time, mainQuestKey, mainQuestTaskKey);
            }
        }

        public void EndSession(DateTime time)
        {
            this.gameSession.End(time);
            this.craftingSession.End(time);
            this.wardrobeSession.End(time);
            // Pause the quest timers.
            this.questTimer.Pause(time);
            this.questTaskTimer.Pause(time);
            // Final flush of current activity.
            string mainQuestKey = CurrentQuestKey;
            string mainQuestTaskKey = CurrentQuestTaskKey;
            // Activity is flushed only while a main-quest task is saved.
            if (mainQuestTaskKey != null)
            {
                this.activity.Flush(time, mainQuestKey, mainQuestTaskKey);
            }
        }

        private IEnumerator FlushActivity()
        {
            while (true)
            {
                yield return new WaitForSeconds(60);

                // Skipped until the core game object exists, since it supplies the time.
                if (Singleton<GameCore>.IsCreated)
                {

                    var currentTime = Singleton<GameCore>.Instance.CurrentTime;
                    var mainQuestKey = CurrentQuestKey;
                    var mainQuestTaskKey = CurrentQuestTaskKey;
                    // Runs even with no saved task, in which case counts are logged with a null
                    // task key.
                    this.activity.Flush(currentTime, mainQuestKey, mainQuestTaskKey);

                }
            }
        }

        private void HandlePanelShow(UIGamePanel panel)
        {
            var currentTime = Singleton<GameCore>.Instance.CurrentTime;
            // Only the crafting and wardrobe panels are timed; other panels are ignored.
            if (panel is UICraftingPanel)
            {
                this.craftingSession.Start(this.userId, currentTime, false);
                OnActivity(ActivityType.CraftingStart);
            }
            else if (panel is WardrobeManagerPanel)
            {
                this.wardrobeSession.Start(this.userId, currentTime, false);
                OnActivity(ActivityType.WardrobeStart);
            }
        }

        private void HandlePanelHide(UIGamePanel panel)
        {
            var currentTime = Singleton<GameCore>.Instance.CurrentTime;
            if (panel is UICraftingPanel)
            {
                this.craftingSession.End(currentTime);
            }
            else if (panel is WardrobeManagerPanel)
            {
                this.wardrobeSession.End(currentTime);
            }
        }

        private void HandleQuestStart(Quest quest)
        {
            var currentTime = Singleton<GameCore>.Instance.CurrentTime;

            // Only main quests drive the timer and the saved key; other quest types are just
            // logged.
            if (quest.QuestType == QuestType.MAIN)
            {
                this.questTimer.Start(this.userId, currentTime);
                // Saved so a later StartSession restarts this quest's timer.
                CurrentQuestKey = quest.key;
            }

            var eventKey = "QuestStart";
            var plist = new Plist();
            plist.Add("type", quest.QuestType.ToString());
            plist.Add("key", quest.key);

            Log.TrackEvent(eventKey, plist);
            Log.TrackGA("QuestInit:" + quest.QuestType + ":" + quest.key);
        }

        private void HandleQuestHandin(Quest quest)
        {
            var currentTime = Singleton<GameCore>.Instance.CurrentTime;

            if (quest.QuestType == QuestType.MAIN)
            {
                // For main quests, the timer's duration is added to both the event and the GA
                // value; other types send no duration.
                var duration = this.questTimer.End(currentTime);
                CurrentQuestKey = null;

                var eventKey = "QuestHandin";
                var plist = new Plist();
                plist.Add("type", quest.QuestType.ToString());
                plist.Add("key", quest.key);
                plist.Add("duration", duration);

                Log.TrackEvent(eventKey, plist);
                Log.TrackGA("QuestHandin:" + quest.QuestType + ":" + quest.key, duration);
            }
            else
            {
                var eventKey = "QuestHandin";
                var plist = new Plist();
                plist.Add("type", quest.QuestType.ToString());
                plist.Add("key", quest.key);

                Log.TrackEvent(eventKey, plist);
                Log.TrackGA("QuestHandin:" + quest.QuestType + ":" + quest.key);
            }
        }

        private void HandleQuestTaskStart(Quest quest, QuestTask task)
        {
            var currentTime = Singleton<GameCore>.Instance.CurrentTime;

            if (quest.QuestType == QuestType.MAIN)
            {
                this.questTaskTimer.Start(this.userId, currentTime);
                // Flushing before the new task key is stored logs the activity counted so far
                // under the previous task, then starts a window for this one.
                this.activity.Flush(currentTime, quest.key, task.key);
                // The saved key also drives the periodic flush in FlushActivity.
                CurrentQuestTaskKey = task.key;
            }

            var eventKey = "QuestTaskStart";
            var plist = new Plist();
            plist.Add("type", quest.QuestType.ToString());
            plist.Add("key", quest.key);
            plist.Add("taskKey", task.key);

            Log.TrackEvent(eventKey, plist);
            Log.TrackGA("QuestTaskStart:" + quest.QuestType + ":" + quest.key + ":" + task.key);
        }

        private void HandleQuestTaskComplete(Quest quest, QuestTask task)
        {
            var currentTime = Singleton<GameCore>.Instance.CurrentTime;


            if (quest.QuestType == QuestType.MAIN)
            {
                // Ends the task timer and clears the saved key, so EndSession skips the activity
                // flush until the next main task starts.
                var duration = this.questTaskTimer.End(currentTime);
                CurrentQuestTaskKey = null;

                var eventKey = "QuestTaskComplete";
                var plist = new Plist();
                plist.Add("type", quest.QuestType.ToString());
                plist.Add("key", quest.key);
                plist.Add("taskKey", task.key);
                plist.Add("duration", duration);
                Log.TrackEvent(eventKey, plist);
                Log.TrackGA("QuestTaskComplete:" + quest.QuestType + ":" + quest.key + ":" + task.key, duration);
            }
            else
            {
                var eventKey = "QuestTaskComplete";
                var plist = new Plist();
                plist.Add("type", quest.QuestType.ToString());
                plist.Add("key", quest.key);
                plist.Add("taskKey", task.key);

                Log.TrackEvent(eventKey, plist);
                Log.TrackGA("QuestTaskComplete:" + quest.QuestType + ":" + quest.key + ":" + task.key);
            }
        }
    }
}
