/*
 * Asks QuestManager to end the episode with the configured code and reports the action finished
 * only after the completion callback runs, whatever success value it passes.
 */
namespace InteractionSystem.Actions
{
    using System;
    using UnityEngine;
    using QuestSystem;

    [CinemaDirector.CutsceneItem("Audio", "ChangeQuestIconAction", CinemaDirector.CutsceneItemGenre.UIItem)]
    public class ActionEndEpisode : Action
    {
        public EpisodeCode code;

        private bool running = true;

        protected override void DoActionImpl(InteractionContext context)
        {
            QuestManager.Instance.EndEpisode(this.code, (success) => {
                // Clearing this flag is what lets IsFinished become true.
                running = false;
            });
        }

        public override bool IsFinished
        {
            get
            {
                return !running;
            }
        }
    }
}
