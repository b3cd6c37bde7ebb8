/*
 * Treats ProjectAssets, Local and StreamingAssets as local sources; IsLocal returns false for
 * every other BundleSourceType value.
 */
namespace Bundles {
    public static class BundleSourceTypeExtensions {
        public static bool IsLocal(this BundleManager.BundleSourceType type) {
            switch (type) {
                case BundleManager.BundleSourceType.ProjectAssets:
                case BundleManager.BundleSourceType.Local:
                case BundleManager.BundleSourceType.StreamingAssets:
                    return true;
            }
            return false;
        }
    }
}
