/*
 * Static logging helpers: UpdateLog prints its message and TapHelper.state only while reporting is
 * true, while UpdateErrorLog always logs an error followed by the state.
 */
using UnityEngine;

public class TutorialLog : MonoBehaviour {
    public static bool reporting = false;
    public TweenPosition tweenPosition;

	public static void UpdateLog(object state) {
        if (reporting) {
            Debug.Log(state);
            Debug.Log (TapHelper.state);
        }
                

    }

    public static void UpdateErrorLog (object state) {
        Debug.LogError(state);
        Debug.Log (TapHelper.state);
    }

}
