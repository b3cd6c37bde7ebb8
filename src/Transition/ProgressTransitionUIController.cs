using UnityEngine;

namespace Transition
{
	/// <summary>
	/// Loading screen for long transitions: a black backdrop with a progress bar and a percentage.
	/// </summary>
	public class ProgressTransitionUIController : TransitionUIController
	{
		private const string PrefabPath = "Prefabs/Loading/Transition (progress)";

		[SerializeField] private UITexture background;
		[SerializeField] private UISprite progressBar;
		[SerializeField] private UILabel progressLabel;

		/// <summary>
		/// Creates the screen under parent, hidden, with blackTex as its backdrop. Returns null when
		/// the prefab is missing; the manager null-checks the controller before every call.
		/// </summary>
		public static TransitionUIController InstantiateFromPrefab(GameObject parent, Texture2D blackTex)
		{
			GameObject prefab = Resources.Load(PrefabPath) as GameObject;
			if (prefab == null)
			{
				Debug.LogError("[Transition] Missing prefab " + PrefabPath);
				return null;
			}

			ProgressTransitionUIController controller = NGUITools.AddChild(parent, prefab).GetComponent<ProgressTransitionUIController>();
			if (controller.background != null && blackTex != null)
			{
				controller.background.mainTexture = blackTex;
			}
			controller.UpdateProgress(0f);
			controller.Show(false);
			return controller;
		}

		/// <summary>
		/// Progress runs from 0 to 1; 0.25 shows a quarter-filled bar and "25%".
		/// </summary>
		public override void UpdateProgress(float progress)
		{
			progress = Mathf.Clamp01(progress);
			if (progressBar != null)
			{
				progressBar.fillAmount = progress;
			}
			if (progressLabel != null)
			{
				progressLabel.text = Mathf.RoundToInt(progress * 100f) + "%";
			}
		}

		public override void Show(bool show)
		{
			gameObject.SetActive(show);
		}

		public override void Destroy()
		{
			Object.Destroy(gameObject);
		}
	}
}
