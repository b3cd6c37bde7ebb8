/*
 * Interaction action that sets the known state of the map region named by regionKey to the
 * serialized state flag through the game's region controller.
 */
using System;
using InteractionSystem;
using UnityEngine;

namespace InteractionSystem.Actions
{
    public class ActionMapSetRegionIsKnown : Action
    {
        public string regionKey = null;
        [SerializeField]
        private bool state = false;

        protected override void DoActionImpl(InteractionContext context)
        {
            GameCore.Instance.RegionController.SetKnownState(regionKey, state);
        }
    }
}
