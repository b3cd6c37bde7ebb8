using System;

using Bundles;
using Sfs2X;

/// <summary>
/// One call per extension request: each helper builds its request, fills in the data and sends
/// it. Every helper returns false, without sending, when the SmartFox client is not connected;
/// the callback then never runs. The helpers are grouped in one file per area
/// (TAExtensionRequestUtility.*.cs).
/// </summary>
public static partial class TAExtensionRequestUtility
{
    public static bool CheckBundleConfig(SmartFox sf, Action<BundleConfigFileRef> onResponse, int version, BundlePlatform platform)
    {
        var request = new TACheckBundleConfigER(sf, onResponse);
        request.InitializeData(version, platform);
        return request.Send();
    }

    public static bool UnlockRAChapter(SmartFox sf, Action<bool> onResponse, string chapterKey)
    {
        var request = new TAUnlockRAChapterER(sf, onResponse);
        request.InitializeData(chapterKey);
        return request.Send();
    }
}
