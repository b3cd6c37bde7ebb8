using UnityEngine;

namespace Transition
{
	/// <summary>
	/// Loading screen for quick transitions: only a backdrop, with no progress shown.
	/// </summary>
	public class SimpleTransitionUIController : TransitionUIController
	{
		private const string PrefabPath = "Prefabs/Loading/Transition (simple)";

		/// <summary>
		/// Creates the screen under parent, hidden. Returns null when the prefab is missing; the
		/// manager null-checks the controller before every call.
		/// </summary>
		public static TransitionUIController InstantiateFromPrefab(GameObject parent)
		{
			GameObject prefab = Resources.Load(PrefabPath) as GameObject;
			if (prefab == null)
			{
				Debug.LogError("[Transition] Missing prefab " + PrefabPath);
				return null;
			}

			SimpleTransitionUIController controller = NGUITools.AddChild(parent, prefab).GetComponent<SimpleTransitionUIController>();
			controller.Show(false);
			return controller;
		}

		/// <summary>
		/// The simple screen has no progress display, so progress is not shown.
		/// </summary>
		public override void UpdateProgress(float progress)
		{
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
