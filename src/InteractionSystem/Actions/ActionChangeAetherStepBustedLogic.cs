/*
 * Sets a referenced AetherstepBustedLogic to the broken mode chosen in the inspector, mapping this
 * action's own BrokenState values one-to-one onto that class's enum. It defaults to Jittery and
 * does nothing when no target is assigned.
 */
namespace InteractionSystem.Actions
{
    using System;

    public class ActionChangeAetherStepBustedLogic : Action
    {
        public AetherstepBustedLogic bustedLogic;
        public BrokenState brokenState = BrokenState.Jittery;

        protected override void DoActionImpl(InteractionContext context = null)
        {
            if (this.bustedLogic == null)
            {
                return;
            }
            // The two enums are separate types, so each value is mapped explicitly.
            switch (brokenState)
            {
                case BrokenState.Unstable: {
                    this.bustedLogic.brokenState = AetherstepBustedLogic.BrokenState.Unstable;
                    break;
                }

                case BrokenState.Jittery: {
                    this.bustedLogic.brokenState = AetherstepBustedLogic.BrokenState.Jittery;
                    break;
                }
            }
        }

        public enum BrokenState
        {
            Unstable,
            Jittery
        }
    }
}
