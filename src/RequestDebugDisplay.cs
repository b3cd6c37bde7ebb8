/*
 * Rewrites a label every frame with the request manager's queue trace and user transaction stack
 * trace, separated by a blank line.
 */
using System.Collections;
using Requests;

[UnityEngine.RequireComponent(typeof(UILabel))]
public class RequestDebugDisplay : UnityEngine.MonoBehaviour
{
    private UILabel label;
 
    private void Awake()
    {
        label = GetComponent<UILabel>();
    }

    private void Update()
    {
        label.text = string.Format("{0}\n\n{1}", RequestManager.Instance.Queue.Trace(), RequestManager.Instance.UserTransactionStack.Trace());
    }
}
