using System;
using System.Collections.Generic;

using EvleNex;
using Sfs2X;

/// <summary>
/// Learning-activity (academy) requests of TAExtensionRequestUtility.
/// </summary>
public static partial class TAExtensionRequestUtility
{
    public static bool GetUnlockedRAChapterKeys(SmartFox sf, Action<List<ChapterDefinition>> onResponse)
    {
        return new TAGetUnlockedRAChaptersER(sf, onResponse).Send();
    }

    public static bool GetRAChapterData(SmartFox sf, Action<ChapterData> onResponse, string chapterKey)
    {
        var request = new TAGetRAChapterER(sf, onResponse);
        request.InitializeData(chapterKey);
        return request.Send();
    }

    /// <summary>
    /// The activities of the chapter that the completed one opens.
    /// </summary>
    public static bool GetNextRAActivities(SmartFox sf, Action<List<ActivityData>> onResponse, ChapterDefinition chapter, string completedActivityKey)
    {
        var request = new TAGetNextRAActivityER(sf, onResponse);
        request.InitializeData(chapter, completedActivityKey);
        return request.Send();
    }

    /// <summary>
    /// onResponse may be null when the caller does not wait for the answer.
    /// </summary>
    public static bool UpdateRAUserActivity(SmartFox sf, Action<bool> onResponse, UserActivityData userActivity)
    {
        var request = new TAUpdateRAUserActivityER(sf, onResponse);
        request.InitializeData(userActivity);
        return request.Send();
    }
}
