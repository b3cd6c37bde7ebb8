/*
 * Feeds the local player avatar's world position to this renderer's material as _PlayerPos each
 * frame, skipping frames without a local player.
 */
using UnityEngine;

public class SetPlayerPos : MonoBehaviour
{
	private Transform playerPos;

	void OnAwake()
	{
		if(ExplorableRoomLogic.instance.localPlayer == null) return;
			
		var pPos = ExplorableRoomLogic.instance.localPlayer.avatar.transform;
	}
	
	void Update () 
	{
		if(ExplorableRoomLogic.instance.localPlayer == null) return;
		
		var pPos = ExplorableRoomLogic.instance.localPlayer.avatar.transform;
		
		renderer.material.SetVector("_PlayerPos", pPos.position);
	}
}
