/*
 * Concrete config whose entries are plain BundleConfigValue objects, optionally rooted at a base
 * path.
 */
using Xml;

namespace Bundles {
    public class BundleConfig : BaseBundleConfig<BundleConfigValue> {
        public BundleConfig() {
        }

        public BundleConfig(string basePath) : base(basePath) {
        }
    }
}
