/*
 * Mirrors the shared room variable aetherLevel from the last joined SmartFox room in a local field
 * and turns it into the playback speed of the WingsAction clip. Start reads maxAetherLevel, syncs
 * once and subscribes to room variable updates. It then waits for the HUD so it can hook the
 * aether meter's collecting callback to a particle highlight. DonateAether first refreshes from
 * the server, then adds the clamped amount locally, posts the new level back, raises quest events
 * and grants RP. Changes made by other players arrive through OnRoomVarsUpdate, which re-reads the
 * variable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InteractionSystem.Actions;
using Item;
using QuestSystem;
using Requests;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

public class GreatEngine : MonoBehaviour
{
	public Animation greatEngineAnimation;

	public bool testReset;
	public bool testDonate;

	public float testAmount;

	[Range(0, 1)]
	public float speed;

	public float aetherLevel;

	public string spinAudioGroupID;

	private float maxAetherLevel;

	public ParticleSystem highlightOnCollectingAether;

	public CutsceneCameraSettings cameraSettings;

	public float cameraFocusTime = 1.5f;
	
	IEnumerator Start()
	{
		// Without a WingsAction clip the animation reference is dropped, so RefreshSpeed never
		// indexes a missing state.
		if (greatEngineAnimation != null
		    && greatEngineAnimation.GetClip ("WingsAction") == null) {
			greatEngineAnimation = null;
		}

		RoomVariable maxAetherLevelVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("maxAetherLevel");
		// The server double passes through a string to become a float; 1000 is used when the room
		// has no maxAetherLevel.
		maxAetherLevel = maxAetherLevelVar != null? float.Parse(maxAetherLevelVar.GetDoubleValue().ToString()) : 1000f;

		// Set the intial stats
		RefreshAetherLevels();
		RefreshSpeed();
		
		// Setup listener for other players 
		Singleton <GameCore>.Instance.SmartFox.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVarsUpdate);

		// Waits one frame per loop until the panel manager exists before touching the HUD.
		while (UIGamePanelManager.Instance == null)
		{
			yield return 0;
		}
		if (UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null)		
		{
			UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate += PlayerCollectAetherUpdate;
		}
		if (!string.IsNullOrEmpty(spinAudioGroupID)) {
			AR_AudioManager.Instance.AddToSoundEffectsPool(spinAudioGroupID, RequestType.SoundEffectBundleDefault);
		}
	}

	void OnDisable()
	{
		// Instance is checked first because the manager may already be gone when this object is
		// disabled.
		if (UIGamePanelManager.Instance != null && UIGamePanelManager.Instance.TheHUD.UIAetherMeter != null)		
		{
			UIGamePanelManager.Instance.TheHUD.UIAetherMeter.onCollectAetherUpdate -= PlayerCollectAetherUpdate;
		}
	}

	void Debug_Reset()
	{
		RoomVariable aetherVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
		if (aetherVar != null) {
			Debug.Log("[AETHER] Server aether at time of reset " + float.Parse(aetherVar.GetDoubleValue().ToString()));
		}
		RoomVariable aetherLevelVar = new SFSRoomVariable("aetherLevel", (double)(0));
		List<RoomVariable> roomVariables = new List<RoomVariable>();
		roomVariables.Add(aetherLevelVar);
		Singleton<GameCore>.Instance.SendRoomVariablesUpdate(new SetRoomVariablesRequest(roomVariables, Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom));
		RefreshAetherLevels();
	}

	/// <summary>
	/// True starts the highlight and false stops it; nothing happens when no particle system is
	/// set.
	/// </summary>
	private void PlayerCollectAetherUpdate(bool collecting)
	{
		if (highlightOnCollectingAether != null)
		{
			if (collecting)
			{
				highlightOnCollectingAether.Play();
			}
			else
			{
				highlightOnCollectingAether.Stop();
			}
		}
	}

	public float DonateAether(float amount)
	{
		RefreshAetherLevels();
		// Non-positive amounts are handed back unchanged. After a donation 0 is returned even if
		// clamping cut the amount: level 950, max 1000 and a donation of 100 give level 1000 and
		// 100 RP.
		if (amount <= 0)
		{
			Debug.Log("[AETHER] Attempting to donate nothing! Not exactly a donation if you ask me. . . Returning.");
			return amount;
		}
		Debug.Log("[AETHER] " + amount + " Aether donated to engine.");
		UpdateAetherLevel(amount);
		Debug.Log("[AETHER] Aether recieved successfully! Aether level = " + aetherLevel);
		RefreshSpeed();
		// The cast truncates, so a donation of 2.7 grants 2 RP.
		GiveRP((int)amount);
		// when engine donation occurs in the overworld you may need to turn global fog into a zero state and return to base over time if the starting player was off
		if (Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.GlobalFog))
		{
			ExplorableRoomLogic.instance.fogController.SetFogToZeroThenReturnToNormal();
		}

		return 0f;
	}

	IEnumerator FocusCameraOnEngine()
	{
		// The player stays locked through a 1 s wait, the blend in, the cameraFocusTime hold and
		// the default blend back, and only then regains control.
		ExplorableRoomLogic.instance.SetPlayerLock(true);
		yield return new WaitForSeconds(1.0f);
		Vector3 pos =         ExplorableRoomLogic.instance.playerCamera.transform.position;

		// Only the target's x is kept; y and z are copied from the player camera.
		cameraSettings.PositionTarget.position = new Vector3(cameraSettings.PositionTarget.position.x, pos.y, pos.z);

		ExplorableRoomLogic.instance.playerCamera.BlendToTarget(cameraSettings);

		if (!string.IsNullOrEmpty(spinAudioGroupID)) {
			AR_AudioManager.Instance.PlaySound(spinAudioGroupID, transform); 
		}

		yield return new WaitForSeconds(cameraSettings.TimeToSwitch + cameraFocusTime + ExplorableRoomLogic.instance.playerCamera.DefaultCameraSettings.TimeToSwitch);

		ExplorableRoomLogic.instance.playerCamera.BlendToTarget((Transform)null);

		ExplorableRoomLogic.instance.SetPlayerLock(false);
	}

	// local and server aether level update.  no return needed
	void UpdateAetherLevel(float amount)
	{
		RoomVariable aetherVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
		if (aetherVar != null) {
			Debug.Log("[AETHER] Server aether at time of recieve " + float.Parse(aetherVar.GetDoubleValue().ToString()));
		}
		// Add Aether (will be RP)
		aetherLevel = Mathf.Clamp(aetherLevel + amount, 0f, maxAetherLevel);
		// Post to server
		RoomVariable aetherLevelVar = new SFSRoomVariable("aetherLevel", (double)(double.Parse(aetherLevel.ToString())));
		List<RoomVariable> roomVariables = new List<RoomVariable>();		
		roomVariables.Add(aetherLevelVar);
		SendDonatedAetherQuestEvent(amount);
		Singleton<GameCore>.Instance.SendRoomVariablesUpdate(new SetRoomVariablesRequest(roomVariables, Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom));
	}

	void SendDonatedAetherQuestEvent(float amount)
	{
		// Both events carry the amount truncated to an int.
		QuestEvent qe = new QuestEvent("DonatedAether");
		qe.parameters["amount"] = (int)amount;
		QuestManager.Instance.ProcessEvent(qe);

		qe = new QuestEvent("AetherUsed");
		qe.parameters["amount"] = (int)amount;
		QuestManager.Instance.ProcessEvent(qe);
	}
	
	void GiveRP(int amount)
	{
		ItemManager.Instance.AddItem("CUR_RP", amount);
		ParticleController.Fire (ParticleController.ParticleType.RP, amount, transform);
	}

	void RefreshAetherLevels()
	{
		// Try to update the local aether level to reflect the server
		if (Singleton <GameCore>.Instance.SmartFox.LastJoinedRoom != null)
			{
				// The local level is overwritten only when the room and its variable both exist;
				// otherwise the last local value stays.
				RoomVariable aetherLevelVar = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("aetherLevel");
				if (aetherLevelVar != null) {
					float serverAetherLevel = float.Parse(aetherLevelVar.GetDoubleValue().ToString());
					Debug.Log("Aether Level refresh from server [" + serverAetherLevel + "]");
					aetherLevel = serverAetherLevel;
					RefreshSpeed();
				}
			}
	}

	void RefreshSpeed()
	{
		// Speed is the fill fraction: 250 out of 1000 gives 0.25.
		speed = 1 / maxAetherLevel * aetherLevel;
		if (greatEngineAnimation != null) {
			greatEngineAnimation["WingsAction"].speed = speed;
		}
	}

	// Called when a variable update happens on the server
	private void OnRoomVarsUpdate(BaseEvent sfsEvt)
	{
		if (sfsEvt.Params.Contains("changedVars"))
		{
			// changedVars lists variable names, and only a change to aetherLevel triggers a
			// re-read.
			ArrayList changedVars = sfsEvt.Params["changedVars"] as ArrayList;
			foreach(object variable in changedVars) {
				if(variable.ToString() == "aetherLevel") {
					Debug.Log("[AETHER] Aether level has been changed by another player!");
					RefreshAetherLevels();
				}
			}
		}
	}
}
