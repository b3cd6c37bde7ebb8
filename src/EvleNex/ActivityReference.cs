/*
 * Holds an activity key and ActivityType set in the inspector on a scene object, and exposes both
 * as read-only properties.
 */
using UnityEngine;

namespace EvleNex
{
    public class ActivityReference : MonoBehaviour
    {
        [SerializeField]
        private string key;
        [SerializeField]
        private ActivityType type;

        public string Key
        {
            get
            {
                return this.key;
            }
        }

        public ActivityType Type
        {
            get
            {
                return this.type;
            }
        }
    }
}
