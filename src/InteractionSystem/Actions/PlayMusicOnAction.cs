/*
 * Registers a "PlayMusicOnAction" item under Props for CinemaDirector cutscenes. It holds the
 * music ID, volume, fade time and loop settings that the action exposes in the editor.
 */
using System;
using CinemaDirector;
using UnityEngine;

namespace InteractionSystem.Actions
{
	[CutsceneItem("Props", "PlayMusicOnAction", CutsceneItemGenre.AnyItem)]
	public class PlayMusicOnAction : Action
	{
		public float volume = 0.15f;

		public float fadeTime = 3f;

		public string musicID = string.Empty;

		public bool loop = true;

		protected override void DoActionImpl(InteractionContext context)
		{
		}
	}
}
