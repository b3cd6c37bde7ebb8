namespace Requests
{
    using UnityEngine;

    /// <summary>
    /// Extension method for Server.RequestType for converting the 
    /// request type into other types.
    /// </summary>
    public static class RequestExtensionMethods
    {
        /// <summary>
        /// Converts a request type to a priority level.
        /// </summary>
        /// <param name="type">Instance of the RequestType that is used to encapsulate the priority level.</param>
        public static RequestPriority ToPriorityLevel(this RequestType type)
        {
            // Any type not listed here falls through to Default priority.
            switch (type)
            {
                case RequestType.ContentUpdate:// IMPORTANT: Updating the priority for Content Update.
                case RequestType.DefaultHighest:
                case RequestType.Default:
                case RequestType.MusicPreloadCritical:
                case RequestType.RoomMusicStream:
                case RequestType.SoundEffectBundleDefault:
                case RequestType.SoundEffectBundleCritical:
                case RequestType.NPCAvatarBundle: // IMPORTANT: something down the road is requiring this to be higher priority
                case RequestType.PCAvatarBundle:
                case RequestType.HoldingItemBundle:
                case RequestType.RoomBundle:
                case RequestType.RoomPropBundle:
                case RequestType.QuestPropBundle:
                case RequestType.UITextureBundleDefault:
                case RequestType.UITextureBundleCritical:
                case RequestType.BattleEffectBundle:
                case RequestType.BattleStatusEffectBundle:
                case RequestType.EvleNexActivityBundle:
                    return RequestPriority.Highest;
                case RequestType.RoomMusicStreamForget:
                    return RequestPriority.MusicStream;
                case RequestType.NPCAvatarBundlePreload:
                    return RequestPriority.Default;
                case RequestType.MusicPreload:
                case RequestType.RoomBundlePreload:
                    return RequestPriority.Background;
            }

            return RequestPriority.Default;
        }

        /// <summary>
        /// Converts a request type to a cancel mode.
        /// </summary>
        public static RequestCancelMode ToCancelMode(this RequestType type)
        {
            // Every type that maps to Highest is never cancelled, so the switch below only matters
            // for lower priorities.
            if (type.ToPriorityLevel() == RequestPriority.Highest)
            {
                return RequestCancelMode.NeverCancel;
            }

            switch (type)
            {
                case RequestType.RoomMusicStream:
                    return RequestCancelMode.NeverCancel;
                case RequestType.RoomMusicStreamForget:
                    return RequestCancelMode.CancelAndForget;
            }

            // Every type except RoomMusicStreamForget ends up as NeverCancel.
            return RequestCancelMode.NeverCancel;
        }

        /// <summary>
        /// Thread priority for decompression job
        /// </summary>
        public static ThreadPriority ToBundleDecompressionThreadPriority(this RequestType type)
        {
            // Only room and room prop bundles get a High decompression thread; every other type
            // uses Normal.
            switch (type)
            {
                // Room stuff doesn't impact load time, except on first load.
                case RequestType.RoomBundle:
                case RequestType.RoomPropBundle:
                    return ThreadPriority.High;
            }

            return ThreadPriority.Normal;
        }

        /// <summary>
        /// Get the number of time to retry.
        /// </summary>
        /// <param name="priority">The instance of the priority being used in this case.</param>
        public static int NumRetryAttempts(this RequestPriority priority, RequestType type)
        {
            // Important: Content Update: Custom... Setting the retry number of attempts based on the type of RequestType thats being requested
            if (type == RequestType.ContentUpdate)
                return 6;

            // ContentUpdate has already returned 6 whatever its priority. High and Highest get 3
            // retries, Background gets none, and all the rest get 2.
            switch (priority)
            {
                case RequestPriority.High:
                case RequestPriority.Highest:
                    return 3;
                case RequestPriority.Background:
                    return 0;
            }

            return 2;
        }

        /// <summary>
        /// Does this priority have a cap on its requests running concurrently?
        /// </summary>
        public static int MaxSlots(this RequestPriority priority)
        {
            // Priorities not listed here, such as Highest and High, return 0.
            switch (priority)
            {
                // Give the default at least 3 for parallel loading.
                case RequestPriority.Default:
                    return 3;
                // Our music priority are for things that cannot run concurrently.
                case RequestPriority.MusicStream:
                    return 1;
                // Keeps background things from taking up too much.
                case RequestPriority.Background:
                    return 2;
            }

            return 0;
        }
    }
}
