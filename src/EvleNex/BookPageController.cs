/*
 * Fills a page's activity slots from chapter data by matching activity keys, and shows or hides
 * the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class BookPageController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private List<ActivityObjRef> activityRefs;

        /// <summary>
        /// For each main activity that has a matching slot, pairs its definition with the user's
        /// record of the same key and shows it. Activities without a slot are skipped, and if
        /// several chapters share a key, the last one shown stays.
        /// </summary>
        public void UpdateActivities(IEnumerable<ChapterData> chapters)
        {
            if (chapters == null)
            {
                return;
            }

            foreach (var c in chapters)
            {
                foreach (var a in c.ChapterDefinition.MainActivities)
                {
                    Debug.Log("Rolling through a chapter activity");
                    Debug.Log("//" + a.ActivityType);

                    var activityRef = activityRefs.Find(r => r.Key == a.Key);

                    if(activityRef == null)
                    {
                        continue;
                    }
                        
                    // May find no record, in which case BookPageActivityController shows the
                    // activity as complete.
                    var userActivity = c.MainUserActivities.Find(ua => ua.Key == a.Key);
                    
                    activityRef.Controller.Show(new ActivityData(a, userActivity));
                }
            }
        }

        public void Show(bool show)
        {
            if(parentObj)
            {
                parentObj.SetActive(show);
            }
        }

        [Serializable]
        private class ActivityObjRef
        {
            public string Key;

            public BookPageActivityController Controller;
        }
    }
}
