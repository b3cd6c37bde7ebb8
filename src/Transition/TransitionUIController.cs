/*
 * Abstract loading-screen view that the manager shows, hides and updates with progress.
 */
using UnityEngine;

namespace Transition
{
    public abstract class TransitionUIController : MonoBehaviour
    {
        public abstract void UpdateProgress(float progress);
        public abstract void Show(bool show);
        public abstract void Destroy();
    }
}
