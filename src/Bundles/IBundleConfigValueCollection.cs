using System.Collections.Generic;

namespace Bundles
{
    /// <summary>
    /// Common interface for implementations of collections of bundle config values e.g. LoadedBundleAssets
    /// Used by things like the SoundEffectManager to keep track of the resources they've loaded and deal with the deallocation
    /// </summary>
    public interface IBundleConfigValueCollection
    {
        /// <summary>
        /// Keys only allows enumeration. NumKeys gives the count without walking the sequence.
        /// </summary>
        IEnumerable<BundleKey> Keys { get; }

        int NumKeys { get; }
    }
}
