using Sfs2X.Entities.Data;
using System.Linq;

namespace EvleNex
{
    #region ActivityData

    /// <summary>
    /// Activity Base storage container, this stores the data for a particular Activity instance.
    /// As stored in the database (user aspect and the activity definition aspect)
    /// NOTE: This is for networked content, except for the caching.
    /// </summary>
    public class ActivityData
    {
        #region Core
        /// <summary>
        /// Private so FromSFSObject can build an empty instance and fill the private setters one at
        /// a time.
        /// </summary>
        private ActivityData()
        { }
        public ActivityData(ActivityDefinition definition, UserActivityData userData) : this()
        {
            UserActivity = userData;
            ActivityDefinition = definition;
        }

        public UserActivityData UserActivity { get; private set; }

        public ActivityDefinition ActivityDefinition { get; private set; }

        #endregion Core

        /// <summary>
        /// Converts an ActivityData instance from the map of a Zone Extension message payload.
        /// </summary>
        public static ActivityData FromSFSObject(ISFSObject obj)
        {
            // A missing payload or an unparsable definition gives null rather than a half-filled
            // activity.
            if (obj == null)
            {
                return null;
            }
            ActivityData activity = new ActivityData();

            activity.ActivityDefinition = ActivityDefinition.FromSFSObject(obj.GetSFSObject("activity"));
            if (activity.ActivityDefinition == null)
            {
                return null;
            }

            // The definition is parsed first because its type chooses the user data class.
            activity.UserActivity = UserActivityData.FromSFSObject(obj.GetSFSObject("userActivity"), activity.ActivityDefinition.ActivityType);
            return activity;
        }
    }

    #endregion
}
