/*
 * Base panel for learning machine tools that reports analytics around each session. Show logs a
 * first-ever open once per tool type, remembered by a PlayerPrefs flag, then logs a session start
 * and records the open time; Hide logs the session length. Subclasses override Tool to say which
 * tool they are.
 */
using UnityEngine;

namespace EvleNex
{	
	public class LearningToolPanel : UIGamePanel
	{
		private float timeOpened;

        protected virtual ToolType Tool
        {
            get
            {
                return ToolType.BibleReader;
            }
        }

		public override void Show ()
		{
            if (!HasEverOpenedTool(Tool))
            {
                // Analytics
                const string kFirstActionTracking = "RALearningMachineToolFirstStart";

                Plist properties = new Plist();

                properties.Add("type", Tool);
                Log.TrackEvent(kFirstActionTracking, properties);

                Log.TrackGA("RA:LearningMachineTool:OpenEver:" + Tool);

                // Set bool values indicating first run
                const string kFirstTool = "Analytics.RA.LearningMachineToolType.HasOpenedAny.";
                // The key is the prefix followed by the enum name, so it must match the one built
                // in HasEverOpenedTool for the first-open event to fire only once per tool.
                PlayerPrefs.SetInt(kFirstTool + Tool, 1);
            }

            {
                // Analytics
                const string kStartActionTracking = "RALearningMachineToolStartSession";

                Plist properties = new Plist();

                properties.Add("type", Tool);
                Log.TrackEvent(kStartActionTracking, properties);

                Log.TrackGA("RA:LearningMachineTool:Open:" + Tool);
            }

            // Start session timer
            timeOpened = Time.realtimeSinceStartup;
			
			base.Show();
		}
		
		/// <summary>
		/// If Hide runs without an earlier Show, timeOpened is still 0 and the logged length is the
		/// time since the app started.
		/// </summary>
		public override void Hide ()
		{
			// Get stop time
			float session = Time.realtimeSinceStartup - timeOpened;

			{
				// Analytics
				const string kEndActionTracking = "RALearningMachineToolEndSession";

				Plist properties = new Plist();

				properties.Add("type", Tool);
				properties.Add("length", session);
				Log.TrackEvent(kEndActionTracking, properties);

				Log.TrackGA("RA:LearningMachineTool:EndSession:" + Tool,
				            session);
			}
						
			base.Hide();
		}

        public static bool HasEverOpenedTool(ToolType toolType)
        {
            const string kFirstTool = "Analytics.RA.LearningMachineToolType.HasOpenedAny.";
            string key = kFirstTool + toolType;

            // A missing key reads as 0, so a tool that was never opened returns false.
            return PlayerPrefs.GetInt(key, 0) != 0;
        }
	}
}
