namespace Requests
{
    /// <summary>
    /// The different types of requests that are available
    /// </summary>
    public enum RequestType
    {
        // Content update check - blocks others until its done
        ContentUpdate = -2,

        // Highest priority in normal range in case one isn't specified
        DefaultHighest = -1,

        // Just the default thing
        Default = 0,

        // Preloading for in game music thingos
        MusicPreload,

        // Preloading music thingos but cannot be interrupted
        MusicPreloadCritical,

        // Streaming a track from a room (or a shared static music player)
        RoomMusicStream,

        // Streaming a room music track that should just be forgotten - used for when we can't wait for the signal to go
        RoomMusicStreamForget,

        // A normal sound effect bundle that's in the middle of a battle or something
        SoundEffectBundleDefault,

        // A sound effect bundle that's so important it can't be interrupted
        SoundEffectBundleCritical,

        // An NPC avatar bundle in the middle of loading a room or something
        NPCAvatarBundle,

        // An NPC avatar that should be preloaded asynchronously so it will be ready when you open your Rep wheel
        NPCAvatarBundlePreload,

        // A PC avatar bundle
        PCAvatarBundle,

        // A thing that we are specifically waiting for because we're currently showing the item get panel for it
        HoldingItemBundle,

        // A room is still loading
        RoomBundle,

        // A room is preloading
        RoomBundlePreload,

        // Props for a loading room
        RoomPropBundle,

        // Item props for multiple quests such as the locker room
        QuestPropBundle, 

        // UI Textures only for 'normal' stuff
        UITextureBundleDefault,

        // UI Textures only for stuff that needs to be done before you can proceed with stuff
        UITextureBundleCritical,
        
        // Battle Effects
        BattleEffectBundle,
        
        // Interactions Effects
        BattleStatusEffectBundle,
        
        //Resistance Activity prefab and data
        EvleNexActivityBundle
    }
}
