/*
 * Plays a named iTween event on a target GameObject as an interaction action. The tween is looked
 * up afresh on each access to the tween property.
 */
using UnityEngine;
using CinemaDirector;
using System;
using InteractionSystem;

namespace InteractionSystem.Actions
{
    [CutsceneItem("Tween", "PlayTween", CutsceneItemGenre.ActorItem)]
    public class ActionPlayTween : Action
    {
        public GameObject Target;
        public string TweenName;

        public ActionPlayTween()
        {
        }

        private iTweenEvent tween
        {
            get { return iTweenEvent.GetEvent(Target, TweenName); }
        }

        protected override float TimeToComplete
        {
            // The action's duration comes from the tween's "time" value, cast to float, or is 0
            // when that key is absent.
            get
            {
                if (tween.Values.ContainsKey("time"))
                    return (float)tween.Values["time"];
                else
                    return 0.0f;
            }
        }

        protected override void DoActionImpl(InteractionContext context)
        {
            // A missing Target or a failed lookup aborts with an exception before anything plays.
            if (Target == null || tween == null)
            {
                throw new UnityException("Target or Tween does not exist!");
            }

            tween.Play();
        }
    }
}
