/*
 * Builds a vertical column of activity buttons from ActivityData and routes a button press to
 * Overwatch to change the current activity. ActivitySelectionController destroys and rebuilds its
 * buttons on each ShowActivities call, keyed by activity definition key so each key gets at most
 * one button. Each button is initialized with a sprite looked up by activity type from an
 * inspector mapping and with the controller's OnActivitySelect as its callback. Awake must run
 * before ShowActivities, since it creates both dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class ActivityButtonController : MonoBehaviour
    {
        [SerializeField] private UILabel titleLabel;
        [SerializeField] private UIButton button;
        [SerializeField] private UISprite iconSprite;

        private ActivityData activity;
        private System.Action<ActivityData> onSelect;

        public void Initialize(ActivityData activity, System.Action<ActivityData> onSelect, string spriteName)
        {
            // Invalid data leaves the button uninitialized, so pressing it does nothing because
            // onSelect stays null.
            if (activity == null || activity.ActivityDefinition == null)
            {
                return;
            }

            this.activity = activity;
            this.onSelect = onSelect;
            if (titleLabel)
            {
                titleLabel.text = ActivityDefinition.ActivityTypeToDisplayableString(activity.ActivityDefinition.ActivityType);
            }

            if (iconSprite)
            {
                iconSprite.spriteName = spriteName;
            }
        }

        public void OnActivityButtonPress()
        {
            if (onSelect != null)
            {
                onSelect(activity);
            }
        }

    }

    public class ActivitySelectionController : MonoBehaviour
    {
        [System.Serializable]
        class ActivityTypeSpriteMapping
        {
            public ActivityType Type;
            public string SpriteName = string.Empty;
        }

        [SerializeField] private GameObject activityParent;
        [SerializeField] private ActivityButtonController activitySelectorPrefab;

        [SerializeField] private ActivityTypeSpriteMapping[] typeToIconMapping;

        private Dictionary<string, ActivityButtonController> activityButtons;
        private Dictionary<ActivityType, string> activityTypeToIconSpriteName;

		[SerializeField] float gapBetweenSelectors = -200f; 

        private void Awake()
        {
            activityButtons = new Dictionary<string, ActivityButtonController>();
            activityTypeToIconSpriteName = new Dictionary<ActivityType, string>();

            // Later mappings for the same type overwrite earlier ones, so the last entry for a
            // type wins.
            foreach (ActivityTypeSpriteMapping m in typeToIconMapping)
            {
                if (activityTypeToIconSpriteName.ContainsKey(m.Type))
                {
                    activityTypeToIconSpriteName[m.Type] = m.SpriteName;
                }
                else
                {
                    activityTypeToIconSpriteName.Add(m.Type, m.SpriteName);
                }
            }
        }
        /// <summary>
        /// Counts buttons already added, which sets the next button's slot in the column.
        /// </summary>
        private int NumChapters
        {
            get { return this.activityButtons.Count; }
        }
        public void ShowActivities(IEnumerable<ActivityData> activities)
        {
            // Old buttons are destroyed before new ones are made; passing null just empties the
            // column.
            foreach(ActivityButtonController c in activityButtons.Values)
            {
                Destroy(c.gameObject);
            }

            activityButtons.Clear();

            if (activities == null)
            {
                return;
            }

            foreach(ActivityData a in activities)
            {
                AddActivityButton(a);
            }
        }

        private void OnActivitySelect(ActivityData activity)
        {
            if (activity == null || activity.ActivityDefinition == null)
            {
                return;
            }

            // Only keys this controller built buttons for are accepted.
            if (!activityButtons.ContainsKey(activity.ActivityDefinition.Key))
            {
                Debug.LogError("[RES.BRIDGE] Could not switch to activity " + activity.ActivityDefinition.Key + ", not being controlled by this controller");
                return;
            }


			Overwatch.instance.ChangeActivity( activity );
        }

		private void AddActivityButton( ActivityData activity )
        {

            if (activity == null || activity.ActivityDefinition == null || !activitySelectorPrefab)
            {
                return;
            }

            // A duplicate key is ignored, keeping the first activity's button.
            if (activityButtons.ContainsKey(activity.ActivityDefinition.Key))
            {
                return;
            }

            ActivityButtonController newActivityButton = Instantiate(activitySelectorPrefab) as ActivityButtonController;
            if (!newActivityButton)
            {
                return;
            }

            string iconSpriteName;
            // A type with no mapping leaves iconSpriteName null, and that null is passed on as the
            // sprite name.
            activityTypeToIconSpriteName.TryGetValue(activity.ActivityDefinition.ActivityType, out iconSpriteName);
            newActivityButton.Initialize(activity, OnActivitySelect, iconSpriteName);

            // Scale is saved before reparenting and restored after, so the prefab keeps its own
            // local scale under activityParent.
            Vector3 startScale = newActivityButton.transform.localScale;
            newActivityButton.transform.parent = activityParent.transform;
            // Buttons stack downward: with the default -200 gap the first sits at y=0, the second
            // at -200, the third at -400.
            newActivityButton.transform.localPosition = new Vector3(0f, (this.NumChapters * gapBetweenSelectors), 0f);
            newActivityButton.transform.localRotation = Quaternion.identity;
            newActivityButton.transform.localScale = startScale;

            activityButtons.Add(activity.ActivityDefinition.Key, newActivityButton);
        }
    }
}
