/*
 * Wraps an NGUI grid and scroll view for a question panel. RefreshGrid re-enables the grid's
 * objects and then re-runs the comparison engine's assignment check. It reaches the panel through
 * Overwatch when that exists and through LearningMachineController otherwise.
 */
using UnityEngine;

namespace EvleNex
{
    
    public class QuestionPanelController : MonoBehaviour
    {
        
        [SerializeField]
        private UIGrid uiGrid = null;

        [SerializeField]
        private UIScrollView uiScrollView = null;

        public UIGrid Grid
        {
            get
            {
                return this.uiGrid;
            }
        }

        /// <summary>
        /// Resets grid position.
        /// </summary>
        public void ResetGrid()
        {
            // With no scroll view assigned, nothing happens.
            if (uiScrollView)
            {
                uiScrollView.ResetPosition();
            }
        }

        public void RefreshGrid()
        {
            if (!uiGrid)
            {
                return;
            }

            // The result includes the grid's own Transform, so the grid object itself is activated
            // too.
            Transform[] children = uiGrid.GetComponentsInChildren<Transform>();
            
            foreach (Transform aSubNode in children)
            {
                aSubNode.gameObject.SetActive(true);
            }

            // Same lookup order as PicketHandler.Awake. Either path needs a current engine with a
            // picket controller.
            if (Overwatch.instance != null)
            {
                Overwatch.instance.ComparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
            }
            else
            {
                LearningMachineController.Instance.ComparisonEnginePanel.CurrentEngine.PicketController.CheckAssignments();
            }
        }
    }
}
