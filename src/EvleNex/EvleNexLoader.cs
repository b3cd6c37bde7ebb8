/*
 * Caches chapter data fetched from the server through TAExtensionRequestUtility over the GameCore
 * SmartFox connection. LoadUnlockedChapterDefinitions and LoadChapter only start asynchronous
 * requests, and their callbacks fill the cache later, so the matching TryGet methods find nothing
 * until a response has arrived. Both loads skip the request when a result is already cached,
 * unless forced is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class EvleNexLoader
    {
        /// <summary>
        /// Stays null until the first unlocked-chapter response arrives, and a null reply leaves it
        /// null.
        /// </summary>
        private List<ChapterDefinition> unlockedChapters;
        /// <summary>
        /// Keyed by chapter key; a key mapped to null marks a forced reload whose reply has not yet
        /// arrived.
        /// </summary>
        private Dictionary<string, ChapterData> chapters;
        public EvleNexLoader()
        {
            chapters = new Dictionary<string, ChapterData>();
        }
        public void LoadUnlockedChapterDefinitions(bool forced = false)
        {
            if (unlockedChapters != null && !forced)
            {
                return;
            }
            TAExtensionRequestUtility.GetUnlockedRAChapterKeys(Singleton<GameCore>.Instance.SmartFox, (List<ChapterDefinition> chapters) =>{
                int num = 0;
                if (chapters != null)
                {
                    num = chapters.Count;
                }
                unlockedChapters = chapters;
                Debug.Log("[RES.OVERWATCH] Retrieved " + num + " unlocked chapter(s) from server");
            });
        }
        public bool TryGetUnlockedChapterDefinitions(out IEnumerable<ChapterDefinition> chapters)
        {
            chapters = unlockedChapters;
            return chapters != null;
        }
        public void LoadChapter(string chapterKey, bool forced = false)
        {
            if (string.IsNullOrEmpty(chapterKey))
            {
                return;
            }
            bool isLoaded = chapters.ContainsKey(chapterKey);
            if (isLoaded && !forced)
            {
                return;
            }
            if (isLoaded)
            {
                // The old entry is cleared, so until the reply arrives TryGetLoadedChapter returns
                // true with null data for this key.
                chapters[chapterKey] = null;
            }
            TAExtensionRequestUtility.GetRAChapterData(Singleton<GameCore>.Instance.SmartFox, (ChapterData data) => {
                if (data == null || data.ChapterDefinition == null)
                {
                    return;
                }
                // Stored under the key that comes back in the returned definition, not under the
                // requested chapterKey.
                chapters[data.ChapterDefinition.Key] = data;
            }, chapterKey);
        }
        public bool TryGetLoadedChapter(string chapterKey, out ChapterData chapterData)
        {
            chapterData = null;
            if (string.IsNullOrEmpty(chapterKey))
            {
                return true;
            }
            if (!chapters.ContainsKey(chapterKey))
            {
                return false;
            }
            chapterData = chapters[chapterKey];
            return true;
        }
    }
}
