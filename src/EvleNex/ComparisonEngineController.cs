/*
 * Holds one comparison engine's picket controller and user data, and indexes its child pickets by
 * identifier. Initialize restores a user's saved engine with picket sounds and winning switched
 * off, sets the depth of the engine's panels, and then switches both back on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class ComparisonEngineController : MonoBehaviour
    {
        [SerializeField]
        private MasterPicketController picketController;
        private Dictionary<int, PicketHandler> pickets;

        public UserComparisonEngineData UserData { get; private set; }

        public MasterPicketController PicketController
        {
            get
            {
                return this.picketController;
            }
        }

        /// <summary>
        /// Built on first access from the active child PicketHandler components and then cached, so
        /// pickets added later are not included; if two pickets share an identifier, the last one
        /// found wins.
        /// </summary>
        public Dictionary<int, PicketHandler> Pickets
        {
            get
            {
                if (this.pickets == null)
                {
                    this.pickets = new Dictionary<int, PicketHandler>();
                    foreach (PicketHandler handler in base.gameObject.GetComponentsInChildren<PicketHandler>())
                    {
                        this.pickets[handler.PicketIdentifier] = handler;
                    }
                }
                return this.pickets;
            }
        }

        public void Initialize(UserComparisonEngineData userCe, int panelDepth)
        {
            // A null userCe leaves UserData and the panels as they were.
            if (userCe != null)
            {
                this.UserData = userCe;
                // Sounds and winning stay off while answer positions are mapped and the panels are
                // redrawn.
                this.picketController.soundsOn = false;
                this.picketController.playerCanWin = false;
                this.UserData.PicketStates.MapAnswerPositions();
                foreach (UIPanel panel in base.gameObject.GetComponentsInChildren<UIPanel>())
                {
                    panel.depth = panelDepth;
                    panel.RebuildAllDrawCalls();
                }
                this.picketController.soundsOn = true;
                this.picketController.playerCanWin = true;
                // The restored answers are checked on this engine.
                this.picketController.CheckAssignments();
            }
        }
    }
}
