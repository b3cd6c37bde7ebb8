using UnityEngine;

/// <summary>
/// The loading screen's tips. Tips does the work: it downloads them and picks one for the player's
/// current main quest.
/// </summary>
public class LoadingTipsScriptableObject : ScriptableObject
{
    /// <summary>
    /// Starts the download once; later calls do nothing while tips are loading or loaded.
    /// </summary>
    public static void StartLoadingInstance()
    {
        if (!isLoading)
        {
            isLoading = true;
            Singleton<Tips>.Instance.Initialise();
        }
    }

    /// <summary>
    /// Empty until the tips have arrived.
    /// </summary>
    public static string GetRandomTip()
    {
        if (!Singleton<Tips>.IsCreated || !Singleton<Tips>.Instance.IsInitialised)
        {
            return string.Empty;
        }

        return Singleton<Tips>.Instance.Get();
    }

    private static bool isLoading;
}
