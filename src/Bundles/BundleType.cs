namespace Bundles
{
    /// <summary>
    /// Platforms that bundles can be supported on
    /// </summary>
    [System.Flags]
    public enum BundlePlatform
    {
        /// <summary>
        /// One bit per platform, so combine with | and test with a mask. OSX is 1 and Android is
        /// 16.
        /// </summary>
        OSX = 1 << 0,
        Windows = 1 << 1,
        WebPlayer = 1 << 2,
        iOS = 1 << 3,
        Android = 1 << 4
    }

    /// <summary>
    /// Values used to fetch game assets via the FetchAssetBundles functions.
    /// 
    /// NOTE: these are defined as a set of bit flags that can be ORed together to select the union of the asset types.
    /// You can pass around an m_requestMask in order to provide any arbitrary set of asset types that should be
    /// downloaded.  This handles the use case of wanting to download all types of assets for batch download and it 
    /// automatically handles any new asset types that are added in the future.
    /// 
    /// made public to allow custom bundle downloading if necessary(Currently used by NPCManager)
    /// </summary>
    [System.Flags]
    public enum BundleType
    {
        /// <summary>
        /// Quest is 1, and each type owns one bit up to Animation at 2048.
        /// </summary>
        Quest = 1 << 0,
        Item = 1 << 1,
        NPC = 1 << 2,
        Prop = 1 << 3,
        ExplorableRoom = 1 << 4,
        BattleRoom = 1 << 5,
        EvleNex = 1 << 6,
        Audio = 1 << 7,
        Music = 1 << 8,
        Generic = 1 << 9,
        Particle = 1 << 10,     // Particle system bundles - these also contain AudioSource prefabs
        Animation = 1 << 11,    // Animation bundles - these also contain AudioSource prefabs

        /// <summary>
        /// ~0 sets every bit, including those with no member yet, so All also covers types added
        /// later.
        /// </summary>
        All = ~0
    }
}
