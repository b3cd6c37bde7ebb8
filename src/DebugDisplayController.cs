/*
 * Toggles a single debug UI overlay. The first call loads the debug prefab from Resources,
 * instantiates it and keeps its controller in a static field, and the next call destroys it. The
 * overlay survives scene loads.
 */
using UnityEngine;

public class DebugDisplayController : MonoBehaviour
{
    private static DebugDisplayController debugDisplayController;

    public static void Toggle()
    {
        // Unity's bool conversion also treats a destroyed object as false, so if the overlay was
        // destroyed elsewhere, the next toggle creates a new one.
        if (debugDisplayController)
        {
            Destroy(debugDisplayController.gameObject);
            debugDisplayController = null;
        }
        else
        {
            GameObject obj = Instantiate(Resources.Load("Prefabs/Debug/UI (debug)")) as GameObject;
            debugDisplayController = obj.GetComponent<DebugDisplayController>();
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
