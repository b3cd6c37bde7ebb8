/*
 * Shows a live text readout of the multiplayer connection and room-transition state on the
 * attached UILabel. Each frame it reads the SmartFox client, the quest manager and the transition
 * manager, then writes one label text.
 */
using UnityEngine;
using QuestSystem;
using Sfs2X;

[RequireComponent(typeof(UILabel))]
public class SfsDebugDisplay : MonoBehaviour
{
    UILabel label;

    void Awake()
    {
        label = GetComponent<UILabel>();
    }

    void Update()
    {
        SmartFox sfs = Singleton<GameCore>.Instance.SmartFox;
        // While a join is in progress the frame is skipped, so the label keeps the last complete
        // readout.
        if (sfs.IsJoining) { return; }

        string numRooms = sfs.JoinedRooms.Count + " room(s) [NumJoined]";
        string lastRoom = (sfs.LastJoinedRoom == null ? "none" : sfs.LastJoinedRoom.Name) + " [LastJoined]";
        // The default room is listed only once the quest manager reports it is ready for a room
        // load.
        string spawnRoom = (QuestManager.Instance.ReadyForRoomLoad ? Singleton<GameCore>.Instance.DefaultRoom : "none") + " [DefaultRoom]";

        string roomList = string.Empty;
        // With rooms "A" and "B" joined this builds "A [0]\nB [1]\n", which is the room name
        // followed by its index.
        for (int i = 0; i < sfs.JoinedRooms.Count; i++)
            roomList += string.Format("{1} [{0}]\n", i, sfs.JoinedRooms[i].Name);

        // Formatted as RoomKey@SpawnPointKey:SpawnPosition, or "none" when no explorable data is
        // set.
        string return_data = Transition.TransitionManager.CurrentExplorableData == null ? "none" :
            Transition.TransitionManager.CurrentExplorableData.RoomKey + "@" + Transition.TransitionManager.CurrentExplorableData.SpawnPointKey + ":" + Transition.TransitionManager.CurrentExplorableData.SpawnPosition;
        return_data += " [CurrentRoom]";

        string return_room = Transition.TransitionManager.ExplorableReturnData == null ? "none" :
            Transition.TransitionManager.ExplorableReturnData.RoomKey + "@" + Transition.TransitionManager.ExplorableReturnData.SpawnPointKey + ":" + Transition.TransitionManager.ExplorableReturnData.SpawnPosition;
        return_room += " [ReturnRoom]";

        // Set them all together.
        label.text = string.Format("{0}\n{1}\n{2}\n{3}\n\n{4}\n{5}", numRooms, lastRoom, spawnRoom, roomList, return_room, return_data);
    }
}
