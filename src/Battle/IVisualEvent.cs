using System.Collections.Generic;

namespace Battle
{
    /// <summary>
    /// Common interface for visual events played during a battle
    /// </summary>
    public interface IVisualEvent
    {
        /// <summary>
        /// FriendlyName and Time are settable. ShortName and ReferencedBundles are read-only here.
        /// </summary>
        string FriendlyName { get; set; }

        float Time { get; set; }

        string ShortName { get; }

        List<Bundles.BundleKey> ReferencedBundles { get; }
    }
}
