using UnityEngine;

namespace Bundles
{
	/// <summary>
	/// Where bundles come from. This build loads them locally (BundleManager's Local source).
	/// </summary>
	public class BundleSettings : ScriptableObject
	{
		[SerializeField]
		private BundleManager.BundleSourceType source = BundleManager.BundleSourceType.Local;

		public BundleManager.BundleSourceType Source
		{
			get { return source; }
		}
	}
}
