/*
 * Fires an animator trigger once when GameCore's requiresAetherSpawn flag is set, and clears the
 * flag so later runs do nothing until it is set again. If no Animator is assigned, one is taken
 * from the parent Prop's children at Start.
 */
namespace InteractionSystem.Actions
{
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    [CinemaDirector.CutsceneItem("Specialised", "AetherStepLogic", CinemaDirector.CutsceneItemGenre.SpecialisedItem)]
    public class ActionAetherStepLogic : Action
    {
        public Animator Anim;
        public string Trigger;

        private void Start()
        {
            if (Anim == null)
            {
                // Takes the first Animator found under the nearest parent Prop.
                this.Anim = NGUITools.FindInParents<Prop>(base.transform).GetComponentInChildren<Animator>();
            }            
        }

        protected override void DoActionImpl(InteractionContext context)
        {
            if (Singleton<GameCore>.Instance.requiresAetherSpawn)
            {
                Debug.Log("[FIX] RequiredAetherSpawn");
                // Cleared before the trigger fires, so the spawn animation plays once per time the
                // flag is set.
                Singleton<GameCore>.Instance.requiresAetherSpawn = false;
                Anim.SetTrigger(Trigger);
            }
            else
            {
                Debug.Log("[FIX] Did not require Aether Spawn");
            }
        }
    }
}
