using System;
using InteractionSystem;

namespace InteractionSystem.Actions
{
    public class ActionMapSetRegionIsKnown : Action
    {
        public string regionKey = null;
        private bool state = false;

        protected override void DoActionImpl(InteractionContext context)
        {
        }
    }
}
