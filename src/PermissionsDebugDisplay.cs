/*
 * Mirrors the permission manager's current permission string into a label through a serialized
 * format string. It redraws on enable and on every update event.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class PermissionsDebugDisplay : MonoBehaviour
{
    private UILabel label;
    [SerializeField]
    private string textFormat = "Permissions: {0}";

    private void Awake()
    {
        label = GetComponent<UILabel>();
    }

    private void OnEnable()
    {
        UpdateDisplay(PermissionManager.Instance.CurrentPermissions);

        // Paired with the removal in OnDisable, so the handler is attached once per enable and a
        // disabled label gets no updates.
        PermissionManager.Instance.OnPermissionUpdate += HandlePermissionUpdate;
    }

    private void OnDisable()
    {
        // Only unsubscribes while the manager singleton exists.
        if (Singleton<PermissionManager>.IsCreated)
        {
            PermissionManager.Instance.OnPermissionUpdate -= HandlePermissionUpdate;
        }
    }

    private void HandlePermissionUpdate(string permissions)
    {
        UpdateDisplay(permissions);
    }

    private void UpdateDisplay(string permissions)
    {
        label.text = string.Format(textFormat, permissions);
    }
}
