/*
 * Immutable description of a battle destination, apart from IsCreatingRoom; ServerRoomName falls
 * back to RoomKey when no override is given.
 */
using Battle;

namespace Transition
{
    public struct BattleRoomTransitionData
    {
        public readonly string RoomKey;
        public readonly string ServerRoomName;
        public readonly MobData MobData;
        /// <summary>
        /// Left writable so a failed create can switch the transition to join mode.
        /// </summary>
        public bool IsCreatingRoom;

        public BattleRoomTransitionData(string roomKey, MobData mobData, bool isCreatingRoom,
            string serverRoomNameOverride = null)
        {
            RoomKey = roomKey;

            // Default server room name to room key
            ServerRoomName = string.IsNullOrEmpty(serverRoomNameOverride) ? RoomKey : serverRoomNameOverride;
            MobData = mobData;
            IsCreatingRoom = isCreatingRoom;
        }
    }
}
