/*
 * Panel whose close button just hides it through the base panel.
 */
using UnityEngine;

namespace EvleNex
{
    public class ActionLearningPanel : UIGamePanel
    {
        public void OnCloseButtonPress()
        {
            this.Hide();
        }
    }
}
