/*
 * Runs as a persistent singleton that receives log lines, info messages and analytics events
 * through Log subscriptions. It writes them as entries to a local log file, which is uploaded in
 * chunks to a remote collector, and it forwards events to analytics. Events raised while no user
 * is identified are queued and replayed on login. Info messages raised before the first successful
 * login response are held until HandleInit writes them. Outside the editor, quitting is deferred
 * until the log upload finishes. A ProgressionTracker is created on first login and then receives
 * room changes, activities and the quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tracking
{
	public class TrackingManager : Singleton<TrackingManager>
	{
		public static bool IsAnalyticsEnabled
		{
			get
			{
				// In the editor analytics is opt-in through a stored flag that defaults to off. In
				// builds it is always on, and the setter does nothing there.
				if (Utils.IsEditor)
				{
					return PlayerPrefs.GetInt("isAnalyticsEnabledInEditor", 0) == 1;
				}
				return true;
			}
			set
			{
				if (Utils.IsEditor)
				{
					PlayerPrefs.SetInt("isAnalyticsEnabledInEditor", value ? 1 : 0);
					PlayerPrefs.Save();
				}
			}
		}

		void Awake()
		{
			DontDestroyOnLoad(gameObject);

			Log.SubscribeLog(HandleLog);
			Log.SubscribeTrackInfo(HandleTrackInfo);
			Log.SubscribeTrackEvent(HandleTrackEvent);
			Log.SubscribeTrackGA(HandleTrackGA);

			// This is the user identified in an earlier run, and it is attached to every log
			// entry.
			lastSessionUserId = PlayerPrefs.GetString("TrackingManager.LastSessionUserId", null);
			preInitInfo = new List<string>();

			preInitTrackableEvents = new List<TrackableEvent>();
			isInitialised = false;

			anonymousGAEvents = new List<GAEvent>();
			isAnonymous = true;

			// CurrentTime caches the formatted timestamp. LateUpdate sets this flag again each
			// frame, so entries in one frame share a timestamp and formatting runs at most once
			// per frame.
			isTimeDirty = true;

			sumoLogFile = new LogFile(Application.persistentDataPath, "Log", HandleUploadSumoLog);

			GameCore.Instance.OnLoginResponseEvent.Subscribe(HandleInit);
		}

		void LateUpdate()
		{
			if (!isTimeDirty)
			{
				isTimeDirty = true;
			}
		}

		void OnApplicationQuit()
		{
			// Application.Quit, called after the upload below, raises this handler again. The flag
			// lets that second call fall through so the application actually exits.
			if (isShuttingDown)
			{
				return;
			}

			isShuttingDown = true;

			if (Utils.IsEditor)
			{
				sumoLogFile.Discard();
				Debug.Log("[TRACK] Discarded sumo log file");
			}
			else
			{
				// The quit is cancelled so the upload can finish, and the upload's completion
				// callback quits again.
				Application.CancelQuit();

				sumoLogFile.Upload(Application.Quit);

				Debug.Log("[TRACK] Flushing sumo log file");
			}
		}

		public void OnOpen(string clientVersion)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}
		}

		public void OnRegister(string userId, string emailAddress)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}

			IdentifyAnonymousUser(userId);
		}

		public void OnLogin(string userId, DateTime time)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}

			IdentifyAnonymousUser(userId);

			// Identification runs first so isAnonymous is false and userId is set before the
			// queued GA and trackable events are replayed.
			foreach (GAEvent event0 in anonymousGAEvents)
			{
				event0.Fire();
			}

			anonymousGAEvents.Clear();

			foreach (TrackableEvent event0 in preInitTrackableEvents)
			{
				event0.Fire(this.userId, isAnonymous);
			}

			preInitTrackableEvents.Clear();

			// Only the first login creates the tracker. Later logins reuse it and do not start a
			// new progression session.
			if (!progression)
			{
				progression = gameObject.AddComponent<ProgressionTracker>();
				progression.StartSession(this.userId, time);
			}
		}

		public void OnLogout(string anonymousUserId)
		{
			// From here events queue again until the next OnLogin. IdentifyAnonymousUser accepts a
			// new id because this flag is set.
			isAnonymous = true;
			userId = anonymousUserId;
		}

		public void OnRoomChange(DateTime time, string serverRoomName)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}

			if (progression)
			{
				progression.OnRoomChange(time, serverRoomName);
			}

			// Clearing the timestamps restarts error throttling in each room.
			errorDic.Clear();
		}

		public void OnActivity(ActivityType type)
		{
			if (progression)
			{
				progression.OnActivity(type);
			}
		}

		public void OnQuit(DateTime time)
		{
			if (progression)
			{
				progression.EndSession(time);
			}
		}

		void HandleLog(string message, string stackTrace, LogType type)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}

			if (type == LogType.Warning || type == LogType.Log)
			{
				return;
			}

			string content = string.Format("{0}\r{1}", message, stackTrace);
			float currTime = Time.realtimeSinceStartup;
			float lastTime = 0;
			// Repeats of a message within one second of its last logged copy are dropped, and the
			// stored time is not updated for them. Copies at 10.0 and 10.5 leave the stored time
			// at 10.0, so a copy at 11.2 is logged.
			if (errorDic.TryGetValue(message, out lastTime))
			{
				if (currTime - lastTime < 1.0f)
				{
					return;
				}
			}
			switch (type)
			{
				case LogType.Error:
					AddToLog("Error", content);
					break;

				case LogType.Assert:
					AddToLog("Assert", content);
					break;

				case LogType.Exception:
					AddToLog("Exception", content);
					break;
			}

			errorDic[message] = currTime;
		}

		void HandleTrackInfo(string message)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}

			if ( string.IsNullOrEmpty(message))
				return;

			if (!isInitialised)
			{
				preInitInfo.Add(message);
				return;
			}

			AddToLog("Info", message);
		}

		void HandleTrackEvent(string name, Plist properties, string log)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}

			TrackableEvent event0 = new TrackableEvent(name, properties, log);
			// The event is written to the log file at once, even while anonymous; only firing it
			// is deferred.
			AddToLog("Event", event0.Log);

			if (isAnonymous)
			{
				preInitTrackableEvents.Add(event0);
				return;
			}
			else
			{
				event0.Fire(userId, isAnonymous);
			}
		}

		void HandleTrackGA(string name, float? value, string log)
		{
			if (!IsAnalyticsEnabled)
			{
				return;
			}

			GAEvent event0 = new GAEvent(name, value, log);
			if (isAnonymous)
			{
				anonymousGAEvents.Add(event0);
				return;
			}
			else
			{
				event0.Fire();
			}
		}

		void HandleInit(LoginResult result)
		{
			// Only the first successful login response initialises the manager. It unsubscribes
			// only if GameCore still exists.
			if (!result.Success || isInitialised)
			{
				return;
			}

			if (Singleton<GameCore>.IsCreated)
				GameCore.Instance.OnLoginResponseEvent.Unsubscribe(HandleInit);

			isInitialised = true;

			foreach (string statement in preInitInfo)
			{
				AddToLog("Info", statement);
			}	

			preInitInfo.Clear();
		}

		void HandleUploadSumoLog(byte[] bytes, Action onComplete)
		{
			// Null or empty data starts no upload, and onComplete is not invoked.
			if (bytes == null || bytes.Length <= 0)
			{
				return;
			}

			StartCoroutine(UploadSumoLogBytesCoroutine(bytes, onComplete));
		}

		void IdentifyAnonymousUser(string userId)
		{
			if (!isAnonymous)
			{
				return;
			}

			isAnonymous = false;
			// This message is logged before userId is replaced, so its entry carries the previous
			// id.
			HandleTrackInfo("Identified as \"" + userId + "\"");
			this.userId = userId;

			// The id is persisted so that later runs record it as lastSessionUserId.
			PlayerPrefs.SetString("TrackingManager.LastSessionUserId", userId);
			PlayerPrefs.Save();
		}

		void AddToLog(string type, string message)
		{
			if (isShuttingDown)
			{
				return;
			}

			sumoLogFile.AddEntry(CurrentTime, userId, type, message, lastSessionUserId);

			if (sumoLogFile.NeedsFlushing)
			{
				sumoLogFile.Upload(null);
				Debug.Log("[TRACK] Flushing sumo log file");
			}
		}

		private string CurrentTime
		{
			get
			{
				if (isTimeDirty)
				{
					currentTime = Utils.TimeToServerFormat(GameCore.Instance.CurrentTime, true);
					isTimeDirty = false;
				}

				return currentTime;
			}
		}

		/// <summary>
		/// In the editor the raw bytes are posted. Builds declare a gzip Content-Encoding header
		/// for the body. A failure is only logged, and onComplete runs either way.
		/// </summary>
		static IEnumerator UploadSumoLogBytesCoroutine(byte[] bytes, Action onComplete)
		{
			WWW www;
			if (Utils.IsEditor)
			{
				www = new WWW("https://endpoint1.collection.us2.sumologic.com/receiver/v1/http/YOUR_SUMOLOGIC_COLLECTOR_TOKEN", bytes);
			}
			else
			{
				string url = "https://endpoint1.collection.us2.sumologic.com/receiver/v1/http/YOUR_SUMOLOGIC_COLLECTOR_TOKEN";
		
				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers.Add("Content-Encoding", "gzip");
		
				www = new WWW(url, bytes, headers);
			}

			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("[TRACKING] Failed to upload log chunk to SumoLogic: " + www.error);
			}

			if (onComplete != null)
			{
				onComplete();
			}
		}

		bool isShuttingDown;

		ProgressionTracker progression;

		string lastSessionUserId;
		string userId;
		bool isAnonymous;
		bool isInitialised;
		List<string> preInitInfo;
		List<TrackableEvent> preInitTrackableEvents;
		List<GAEvent> anonymousGAEvents;

		string currentTime;
		bool isTimeDirty;

		LogFile sumoLogFile;

		/// <summary>
		/// Maps each logged error message to the realtimeSinceStartup at which it was last logged.
		/// </summary>
		private Dictionary<string, float> errorDic = new Dictionary<string, float>();
	}
}
