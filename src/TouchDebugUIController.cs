using UnityEngine;

/// <summary>
/// Controller for a set of buttons on the screen that give 1-tap access to various debug tools
/// </summary>
public class TouchDebugUIController : MonoBehaviour
{
    [SerializeField]
    private GameObject buttonsParent;

    private void Awake()
    {
        // Keeps the debug buttons alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    public static void Show()
    {
        GameObject prefab = Instantiate(Resources.Load("Prefabs/Debug/UI (touch debug)")) as GameObject;
        DebugDisplayController ddc = prefab.GetComponent<DebugDisplayController>();
    }

    public void OnToggleUIButtonPress()
    {
        // Unity's null check also skips toggling when buttonsParent is unassigned or destroyed.
        if (buttonsParent)
        {
            buttonsParent.SetActive(!buttonsParent.activeSelf);
        }
    }

    public void OnDevConsoleButtonPress()
    {
        DevelopersConsole.Instance.ToggleConsole();
    }

    public void OnLogButtonPress()
    {
        DebugConsole.Toggle();
    }

    public void OnDebugDisplayButtonPress()
    {
        DebugDisplayController.Toggle();
    }
}
