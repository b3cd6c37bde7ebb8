using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using QuestSystem;
using Item;
using UnityEngine;

namespace Battle
{
	/// <summary>Combatants involved in a move: the mover, the opponent and both parties.</summary>
	public struct MoveCombatants
	{
		private List<CombatantViewController> all;
		
		public readonly CombatantViewController Self;
		public readonly IEnumerable<CombatantViewController> SelfParty;
		public readonly CombatantViewController Other;
		public readonly IEnumerable<CombatantViewController> OtherParty;

		public MoveCombatants(CombatantViewController self, IEnumerable<CombatantViewController> selfParty, CombatantViewController other, IEnumerable<CombatantViewController> otherParty)
		{
			this.Self = self;
			// A null party becomes an empty list, so All and GetParty never yield null.
			this.SelfParty = selfParty ?? new List<CombatantViewController>();
			this.Other = other;
			this.OtherParty = otherParty ?? new List<CombatantViewController>();

			// Self and Other are not added on their own, so TryFind and All only reach combatants
			// listed in one of the parties.
			this.all = new List<CombatantViewController>(this.SelfParty);
			this.all.AddRange(this.OtherParty);
		}

		public IEnumerable<CombatantViewController> All
		{
			get { return this.all; }
		}

		public bool TryFind(int combatantId, out CombatantViewController controller)
		{
			controller = this.all.Find(c => c.Id == combatantId);
			return controller != null;
		}

		public CombatantViewController Get(Target.PartyType partyType)
		{
			// Any party type other than Self resolves to Other.
			return partyType == Target.PartyType.Self ? Self : Other;
		}

		public IEnumerable<CombatantViewController> GetParty(Target.PartyType party)
		{
			return party == Target.PartyType.Self ? this.SelfParty : this.OtherParty;
		}
	}

	/// <summary>Behaviour of in-battle character objects.</summary>
	public class CombatantViewController : MonoBehaviour
	{
		private const int LowestMaxHealth = 1;		// Used to prevent division by zero
		/// <summary>
		/// 8 aether heals 10 health, and 10 health is worth 8 aether.
		/// </summary>
		private const float AetherToHealthRatio = 1.25f;
		private const float HealthToAetherRatio = 1.0f / AetherToHealthRatio;
		
		[SerializeField] private BattleAvatar avatar;
		[SerializeField] private Transform rootTransform;
		[SerializeField] private CombatantInteractionListener interactionListener;

		public SFSRoom room;
		public int maxHealth;
		public int currentHealth;
		
		private float tweenedHealth; // The health visually displayed by the UI
		
		// Weapon held by plaer
		private string loadedPcWeaponKey;

		// Descriptions of moves that this combatant has carried out, keyed by move descriptor
		private HashSet<MoveRecordId> moveHistory;
		public int lastRoundPlayedOutAMove;

		// Active status effects
		private List<BaseStatusEffect> activeStatusEffects;
		private bool cantMoveBecauseOfStatusEffects;
		
		// For selecting
		private HighlightableObject highlight;
		
		// Empty until first walk around speech
		private UIBanterPanel speechBubble;

		public int Id { get; private set; }
		public string CombatantName { get; private set; }
		public Transform Parent { get; private set; }
		public bool IsInitialised { get; private set; }

		public NpcBehaviourDefn NpcBehaviour { get; private set; }
		public int NpcDodgeValue { get; private set; }
		public int NpcArmorValue { get; private set; }
		public bool NpcHasRage { get; private set; }
		public int NpcCurrentChargeValue { get; private set; }
		public int NpcTotalChargeValue { get; private set; }

		public bool IsPlayer { get; private set; }
		public bool IsAlly { get; private set; }

		public BattleAvatar Avatar
		{
			get { return this.avatar; }
		}

		public UIHealthBar HealthBar { get; set; }

		
		// 0.0 = 0%, 0.5 = 50% etc.
		public float HealthPercentage
		{
			// Before the first health update maxHealth is 0, so float division gives NaN rather
			// than throwing. Afterwards UpdateHealth keeps maxHealth at least LowestMaxHealth.
			get { return (float)this.currentHealth / (float)this.maxHealth; }
		}


		// 0.0 = 0%, 0.5 = 50% etc. but it's a percentage of the visual tween that's displayed in the UI.
		public float TweenedHealthPercent
		{
			get { return tweenedHealth / maxHealth; }
		}

		public bool IsAlive
		{
			// A fresh combatant has 0 of 0 health. Counting maxHealth <= 0 as alive lets the first
			// UpdateHealth pass its guard instead of treating the combatant as dead.
			get { return currentHealth > 0 || maxHealth <= 0; }
		}

		public int CurrentLevel { get; private set; }
		
		private static CombatantViewController CreateCombatant(BaseCombatantState state, Transform parent)
		{
			// Make the Combatant visual from prefab
			GameObject combatant = Instantiate(Resources.Load("Prefabs/Combatant")) as GameObject;
			// Without a parent the object is not reparented and keeps its instantiated transform.
			if (parent)
			{
				combatant.transform.parent = parent;
				combatant.transform.localPosition = Vector3.zero;
				combatant.transform.localRotation = Quaternion.identity;
			}

			CombatantViewController c = combatant.GetComponent<CombatantViewController>();
			// -1 matches BaseCombatantState.InvalidId.
			int combatantId = state == null ? -1 : state.CombatantId;
			c.Initialise(combatantId, parent);

			return c;
		}

		public static CombatantViewController CreateNonPlayableCombatant(
		    NonPlayableCombatantState state, Transform parent)
		{
			CombatantViewController controller = CreateCombatant(state, parent);
			// Must be set before UpdateNpc, which returns early for players.
			controller.IsPlayer = false; // Only change this when we're sure it's a player!
			controller.IsAlly = state.IsAlly;
			controller.UpdateNpc(state);
			controller.ChangeNpcAvatar(state.NpcKey);

			return controller;
		}

		public static CombatantViewController CreatePlayableCombatant(
		    PlayableCombatantState state, Transform parent)
		{
			CombatantViewController controller = CreateCombatant(state, parent);
			// Must be set before UpdatePc, which does nothing unless IsPlayer is true.
			controller.IsPlayer = true;
			controller.IsAlly = true;
			controller.CurrentLevel = state.CurrentLevel;
			controller.UpdatePc(state);
			controller.ChangePcAvatar(state.AvatarXml);

			return controller;
		}

		private void Initialise(int combatantId, Transform parent)
		{
			this.Parent = parent;

			// When the link is available, GET IT!
			StartCoroutine(InitialiseAvatarCoroutine());

			// Update identification info
			Id = combatantId;

			// Init history
			moveHistory = new HashSet<MoveRecordId>();
			lastRoundPlayedOutAMove = -1;

			activeStatusEffects = new List<BaseStatusEffect>();
			
			// Without a listener, this combatant offers no move selection or aether heal.
			if (interactionListener) interactionListener.Initialise(this, OnMoveSelected, OnAetherHeal);
			
			// Highlight!
			highlight = this.gameObject.AddComponent<HighlightableObject>();
		}

		// Co-routine: Wait for avatar to load, then set it up properly
		private IEnumerator InitialiseAvatarCoroutine()
		{
			// Initialise starts this coroutine, and the Create methods set IsPlayer, IsAlly and
			// health only after Initialise returns. A coroutine runs inline until its first yield,
			// so the checks below depend on this wait.
			while (!Avatar.Ready)
			{
				yield return null;
			}

			// Disable showing non-player combatant names
			if (!IsPlayer && IsAlly)
			{
				TextMesh tm = gameObject.GetComponentInChildren<TextMesh>();
				if (tm) tm.gameObject.SetActive(false);
			}

			// Make ready to add weapons when we get them, etc.
			Avatar.CreateAnimatorController();

			// And enter the battle state
			if (!IsPlayer && IsAlive)
			{
				Avatar.EnterBattleState();
			}

			IsInitialised = true;
			Debug.Log("[BATTLE.COMBATANTS] Initialised avatar of new combatant with combatant id " + Id);
		}

		public void LeaveBattle()
		{
			if (speechBubble != null)
			{
				speechBubble.Hide();
			}

			if (HealthBar)
			{
				Destroy(HealthBar.gameObject);
			}
			
			Destroy(this.gameObject);
		}

		private void Awake()
		{
			IsInitialised = false;
		}

		private void Update()
		{
			// The tween snaps to the real value every frame, so TweenedHealthPercent equals
			// HealthPercentage from the next frame on.
			tweenedHealth = currentHealth;
		}

		private void ChangeNpcAvatar(string mediaBundleInnerKey)
		{
			avatar.ChangeNpc("Bundle:" + mediaBundleInnerKey);
		}
		
		private void ChangePcAvatar(string avatarXml)
		{
			// If no xml, create a default one
			if (string.IsNullOrEmpty(avatarXml))
				avatarXml = AvatarConfig.CreateDefault(true).ToString();
			
			avatar.ChangePc(avatarXml);
		}

		// A move has just been selected by the local player 
		private void OnMoveSelected(BaseMoveDefn move, ItemDefn item, CombatantViewController target)
		{
			// Hand the selection to the battle room logic
			Singleton<BattleRoomLogic>.Instance.OnMoveSelectedHandler(move, item, target);

			// Deselect inventory item in the UI
			InventoryPanelTouchManager.Instance.Deselect();
		}

		private float OnAetherHeal(float aetherAmount)
		{
			float hpAmount = aetherAmount * AetherToHealthRatio;
			// Overflow is the part of the heal above max. With max 100, current 95 and 8 aether:
			// 10 health, overflow 5, health after is 100, 4 aether comes back and 4 is sent as
			// used. The number shown is the full 10, not the capped 5.
			float missingHpFromAetherHeal = Mathf.Max(0f, hpAmount - (maxHealth - currentHealth));
			
			// Add Number message
			HealthBar.DamageNumbersController.GenerateHit((int) -hpAmount, IsAlly, string.Empty);

			// Find what the health will be at after the heal
			int healthAfterHeal = currentHealth + Mathf.RoundToInt(hpAmount - missingHpFromAetherHeal);
			
			// Remaining aether
			float extraAether = missingHpFromAetherHeal * HealthToAetherRatio;
			int validAetherAmount = Mathf.RoundToInt(aetherAmount - extraAether);
			
			// Send the health to the battle server
			BattleHealRequestData brrScript = new BattleHealRequestData(Id, validAetherAmount, healthAfterHeal);
			Singleton<BattleRoomLogic>.Instance.OnAetherHeal(brrScript);

			// Send a quest event
			QuestEvent qe_played_item = new QuestEvent("AetherUsed");
			qe_played_item.parameters["amount"] = validAetherAmount;

			QuestManager.Instance.ProcessEvent(qe_played_item);
			
			// Returns the aether that the heal did not use.
			return extraAether;
		}

		// Updates an NPC's current visual status.  If the NPC is killed, flags that.
		public void UpdateNpc(NonPlayableCombatantState npc)
		{
			if (IsPlayer)
			{
				return;
			}

			// Handles a null state itself, so nothing changes for null input.
			UpdateCombatantFromState(npc);

			if (npc == null)
				return;

			// Update NPC specific data
			NpcBehaviour = npc.Behaviour;
		}

		// Updates a PC's current visual status.  If the PC is killed, flags that.
		public void UpdatePc(PlayableCombatantState pc)
		{
			if (!IsPlayer)
			{
				return;
			}

			UpdateCombatantFromState(pc);
			if (pc == null)
				return;

			UpdatePcHeldWeaponByKey(pc.CurrentWeaponKey);
		}

		private void UpdateCombatantFromState(BaseCombatantState state)
		{
			if (state == null)
				return;

			// Health is applied before status effects. TryAddStatusEffect refuses dead combatants,
			// so a state that kills this combatant adds no effects.
			UpdateHealth(state.CurrentHealth, state.MaxHealth);
			CombatantName = state.Name;
			UpdateStatusEffects(state);
			
			var npc = state as NonPlayableCombatantState;
			if (npc != null)
			{
				NpcCurrentChargeValue = npc.CurrentCharge;
				NpcTotalChargeValue = npc.TotalCharge;
			}

			// Update health bar
			if (HealthBar && HealthBar.Name)
			{
				HealthBar.Name.text = CombatantName;
			}
		}
		
		// Immediately apply record to local combatant
		private void ApplyHitRecord(HitRecord record)
		{
			// Damage visuals
			int damage = record.Damage.Amount;
			HealthBar.DamageNumbersController.GenerateHit(damage, IsAlly, record.DamageType);
			
			// Make sure hits received by this combatant are from us!
			if (record == null || record.CombatantId != Id)
				return;
			
			// Now actually apply the damage....
			int newHealth = currentHealth - damage;
			// A negative damage amount raises health. The result is clamped to 0..max, and it is
			// ignored once dead.
			UpdateHealth(newHealth, maxHealth);

			if (record.Damage.Amount > 0)
			{
				if (IsAlive)
				{
					// The reaction is skipped while layer 0 is in the Attack state, so it does not
					// cut an attack short.
					if (!(avatar.characterAnim.animator.GetCurrentAnimatorStateInfo(0).IsName("Attack")))
					{
						// Play damage reaction
						avatar.PlayAnimation("Damage");
					}
				}
    		}
			
			// Show indicators for first status effect activations
			foreach (StatusEffectType sefType in record.ActivatedStatusEffectsOnHitCombatant)
			{
				if (HealthBar && HealthBar.ResultantController)
				{
					HealthBar.ResultantController.ShowResult(sefType);
				}
			}
			
			// Remove status effects
			foreach (StatusEffectType sefType in record.RemovedStatusEffects)
			{
				// Removals run before additions here, so a type present in both lists ends up
				// active.
				RemoveStatusEffect(sefType);
			}
			
			// Add/update status effects
			foreach (BaseStatusEffect sef in record.AddedStatusEffects)
			{
				AddOrUpdateStatusEffect(sef);
			}
		}

		private void ApplyHitterRecord(HitRecord record)
		{
			// Show indicators for first status effect activations
			foreach (StatusEffectType sefType in record.ActivatedStatusEffectsOnHitterCombatant)
			{
				if (HealthBar && HealthBar.ResultantController)
				{
					HealthBar.ResultantController.ShowResult(sefType);
				}
			}
		}

		// Immediately apply record to local combatant
		private void ApplyStatusEffectRecord(StatusEffectRecord record)
		{
			// Just to be safe
			if (record == null || record.CombatantId != Id)
				return;
			
			// Here the addition runs before the removals, so a type that is both added and removed
			// ends up gone.
			AddOrUpdateStatusEffect(record.StatusEffect);
			
			// Show indicators for first status effect activations
			foreach (StatusEffectType sefType in record.ActivatedStatusEffects)
			{
				if (HealthBar && HealthBar.ResultantController)
				{
					HealthBar.ResultantController.ShowResult(sefType);
				}
			}
			
			// Remove status effects
			foreach (StatusEffectType sefType in record.RemovedStatusEffects)
			{
				RemoveStatusEffect(sefType);
			}
		}

		public void UpdateForVictory()
		{
			if (IsPlayer)
			{
				avatar.DropAllWeapons();
			}
			
			Avatar.PlayAnimation("Victory");
			ClearAllStatusEffects();
		}

		// This is called by all the other functions that modify the combatant state
		private void UpdateHealth(int current, int max)
		{
			// DO NOT UPDATE THE HEALTH IF A COMBATANT IS DEAD!
			if (!IsAlive)
				return;

			// Once dead, health and max are frozen; nothing here revives a combatant. A max of 0
			// from the server becomes 1.
			maxHealth = max;
			if (maxHealth < LowestMaxHealth)
			{
				maxHealth = LowestMaxHealth;
			}
			
			// Clamp health from 0 to max health
			currentHealth = Mathf.Clamp(current, 0, maxHealth);

			// Die runs only once, because every later call returns at the IsAlive guard.
			if (!IsAlive)
			{
				Die();
			}
		}

		// Called by UpdateHealth() when health falls to 0
		private void Die()
		{
			if (IsPlayer)
			{
				avatar.DropAllWeapons();
			}
			
			if(interactionListener)
			{
				// Removing the listener ends move selection and aether healing on this combatant.
				Destroy(interactionListener);
			}
			
			// Trigger dead animation
			Avatar.PlayAnimation("Die", true);
			
			// They can no longer select moves, though.
			ClearAllStatusEffects();
			
			// Nor can you select them
			if(highlight != null)
			{
				highlight.enabled = false;
			}
		}

		// Updates the weapon the player is holding, if the item key is different from the last one
		public void UpdatePcHeldWeaponByKey(string weaponKey)
		{
			ItemDefn item = null;
			if (!string.IsNullOrEmpty(weaponKey))
			{
				item = ItemManager.Instance.GetItemDefinition(weaponKey);
			}
			
			UpdatePcHeldWeaponByItem(item);
		}
		
		// Updates the weapon the player is holding, if the item is different from the last one
		public void UpdatePcHeldWeaponByItem(ItemDefn item)
		{
			// Useable items drop the weapon like an empty hand. A weapon with the loaded key is a
			// no-op. Other categories leave the held weapon as it is.
			if (item == null || item.category == ItemCategory.Useable)
			{
				avatar.DropAllWeapons();
				loadedPcWeaponKey = null;
			}
			else if (item.category == ItemCategory.Weapon && item.key != loadedPcWeaponKey)
			{
				avatar.DropAllWeapons();
				Avatar.HoldItem(item, null);

				loadedPcWeaponKey = item.key;
			}
		}

		// If they're alive and not held back by status effects
		public bool CanMove()
		{
			if (!IsAlive)
			{
				return false;
			}
			if (cantMoveBecauseOfStatusEffects)
			{
				return false;
			}

			return true;
		}

		public bool HasPlayedOutMove(int roundId)
		{
			// Compares rounds only, whichever move was played.
			return roundId <= lastRoundPlayedOutAMove;
		}

		// Returns true iff playback of the move record has started
		public bool PlayOutMove(MoveRecord move, MoveCombatants combatants, float delay, Action onComplete,
		    float maxTimeToWaitForDownload)
		{
			// Don't play the same move twice
			if (move == null || !moveHistory.Add(move.Id))
				return false;

			// Set before the coroutine starts, so callers see it as soon as this returns true.
			IsPlayingOutMove = true;

			// Kick off co-routine
			StartCoroutine(PlayOutMoveCoroutine(move, combatants, delay, onComplete, maxTimeToWaitForDownload));
			// Holds the round of the most recently started move, not the highest one. An older
			// round played later lowers it.
			lastRoundPlayedOutAMove = move.Id.RoundId;
			
			return true;
		}

		private IEnumerator PlayOutMoveCoroutine(
			MoveRecord move,
			MoveCombatants combatants,
			float delay,
			Action onComplete,
		    float maxTimeToWaitForDownload)
		{
			// Wait...
			if (delay > 0f)
				yield return new WaitForSeconds(delay);

			// Handlers are installed before playback so records fire while the visuals run. Every
			// hit record also goes to Self as the hitter, even when the hit combatant is not in
			// either party.
			move.SetEventHandlers(
				record =>
				{
					// Affect the player hit by damage and status effects
					CombatantViewController hitCombatant;
					if (combatants.TryFind(record.CombatantId, out hitCombatant))
					{
						hitCombatant.ApplyHitRecord(record);
					}
					
					// Show status effect indicators on the hitter
					combatants.Self.ApplyHitterRecord(record);
				},
				record =>
				{
					CombatantViewController c;
					if (combatants.TryFind(record.CombatantId, out c))
					{
						c.ApplyStatusEffectRecord(record);
					}
				});

			// Visual playback of the move including downloading, then scroll to the top and play the move 
			if (move.Visuals != null)
			{
				VisualResolutionPlayer player = new VisualResolutionPlayer(combatants, move);
				
				// Listen for abort loading events so we can skip playing the move
				Singleton<GameCore>.Instance.SmartFox.AddEventListener("BATTLE_ABORT_LOADING", player.OnAbortLoading);

				// If we're still loading, send client state
				float startLoadingTime = Time.realtimeSinceStartup;
				Debug.Log("[COMBATANT] Started loading move for " + CombatantName);
				// One object is reused. clientState is overwritten for the loading, resolving and
				// idle messages, sent in that order.
				SFSObject scParams = new SFSObject();
				scParams.PutUtfString( "clientState", "loading" );
				Singleton<GameCore>.Instance.SmartFox.Send( new ExtensionRequest( "BATTLE_SET_CLIENTSTATE", scParams, (Room) room ) );
				
				// Wait for it to be ready
				yield return StartCoroutine(player.GetReadyCoroutine(maxTimeToWaitForDownload));

				// Removed once ready, so an abort is only heard while loading.
				Singleton<GameCore>.Instance.SmartFox.RemoveEventListener("BATTLE_ABORT_LOADING", player.OnAbortLoading);

				Debug.Log("[COMBATANT] Finished loading move for "  + CombatantName + ", now visualising");
				scParams.PutUtfString( "clientState", "resolving" );
				Singleton<GameCore>.Instance.SmartFox.Send( new ExtensionRequest( "BATTLE_SET_CLIENTSTATE", scParams, (Room) room ) );
				
				// Play it!
				yield return StartCoroutine(player.Play(maxTimeToWaitForDownload));
				Debug.Log("[COMBATANT] Finished visualising move for " +  CombatantName + ", now idling");
				scParams.PutUtfString( "clientState", "idle" );
				Singleton<GameCore>.Instance.SmartFox.Send( new ExtensionRequest( "BATTLE_SET_CLIENTSTATE", scParams, (Room) room ) );
			}
			else
			{
				yield return new WaitForSeconds(0.5f);	// A beat to visualise the turn number change before continuing...
				Debug.LogWarning("[BATTLE] Resolution has no visuals, skipping all the niceness");
			}

			// Handlers are cleared only after the remaining events fire, so those events still
			// reach the combatants.
			move.TriggerRemainingEvents();
			move.SetEventHandlers(null, null);

			FinishPlayingOutMove(onComplete);
			// onComplete runs while IsPlayingOutMove is still true.
			IsPlayingOutMove = false;
		}

		public bool IsPlayingOutMove { get; private set; }

		private void FinishPlayingOutMove(Action onComplete)
		{
			if (onComplete != null)
			{
				onComplete();
			}
		}

		#region Status Effects
		
		public void RemoveExpiredStatusEffects(BaseCombatantState state)
		{
			if (state == null) return;
			
			foreach (BaseStatusEffect sef in state.ExpiredStatusEffects)
			{
				RemoveStatusEffect(sef.Type);
			}
		}
		
		// Pull effects from the state and transfer them to this combatant
		private void UpdateStatusEffects(BaseCombatantState state)
		{
			if (state == null) return;
			
			// Update move-ability flags
			bool cantMove = false;
			var sefs = state.ActiveStatusEffects;
			// Movement is blocked if any single effect forbids it. Effects missing from the state
			// are not removed here; RemoveExpiredStatusEffects and the move records do that.
			foreach (var sef in sefs)
			{
				if (!sef.CanCombatantMove())
				{
					cantMove = true;
				}
			
				AddOrUpdateStatusEffect(sef);
			}
			
			// Also update npc values
			if(!IsPlayer) UpdateNpcStats(sefs);
			
			this.cantMoveBecauseOfStatusEffects = cantMove;
		}

		private void UpdateNpcStats(IEnumerable<BaseStatusEffect> sefs)
		{
			// Reset first
			NpcArmorValue = 0;
			NpcDodgeValue = 0;
			NpcHasRage = false;

			// Reset first, so types missing from the list read as zero or false. If a type appears
			// twice, the last one wins.
			foreach (var sef in sefs)
			{
				switch (sef.Type)
				{
					case StatusEffectType.Armour:
						var armourSef = sef as ArmourStatusEffect;
						if (armourSef != null) { NpcArmorValue = armourSef.ArmourValue; }
						break;
					case StatusEffectType.Dodge:
						var dodgeSef = sef as DodgeStatusEffect;
						if (dodgeSef != null) { NpcDodgeValue = dodgeSef.DodgeValue; }
						break;
					case StatusEffectType.HasRage:
						var hasRageSef = sef as HasRageStatusEffect;
						if (hasRageSef != null) { NpcHasRage = hasRageSef.HasRage; }
						break;
				}
			}
		}

		// Add a status effect or update an existing effect of the same type on this combatant
		private void AddOrUpdateStatusEffect(BaseStatusEffect sef)
		{
			if (sef == null)
			{
				return;
			}
		
			// Remove and re-add so the avatar picks up the new rounds left. On a dead combatant
			// the old effect is removed and TryAddStatusEffect refuses the new one, leaving none.
			if (HasStatusEffect(sef.Type))
			{
				// Remove and re-add the effect to avoid complications with actions (worm cursor)
				activeStatusEffects.RemoveAll(s => s.Type == sef.Type);
				Avatar.RemovePassiveStatusEffect(sef.Type);
				TryAddStatusEffect(sef);
			}
			else
			{
				TryAddStatusEffect(sef);
			}
		}

		private bool TryAddStatusEffect(BaseStatusEffect sef)
		{
			// At most one effect per type is kept.
			if (sef == null || HasStatusEffect(sef.Type) || !IsAlive)
			{
				return false;
			}

			Debug.Log("[Combatant] Adding status effect " + sef.Type + " on combatant " + Id + " with " + sef.RoundsLeft + " round(s) left");
			Avatar.AddPassiveStatusEffect(sef.Type, IsPlayer, sef.RoundsLeft);

			activeStatusEffects.Add(sef);
			return true;
		}

		private void RemoveStatusEffect(StatusEffectType type)
		{
			if (!HasStatusEffect(type))
			{
				return;
			}

			Debug.Log("[Combatant] Removing status effect " + type + " on combatant " + Id);
			Avatar.RemovePassiveStatusEffect(type);

			activeStatusEffects.RemoveAll(sef => sef.Type == type);
		}

		private bool HasStatusEffect(StatusEffectType type)
		{
			return activeStatusEffects.Find(sef => sef.Type == type) != null;
		}

		public IEnumerable<BaseStatusEffect> StatusEffects
		{
			get { return this.activeStatusEffects; }
		}

		public bool HasAnyStatusEffects
		{
			get { return activeStatusEffects.Count > 0; }
		}

		private void ClearAllStatusEffects()
		{
			// Types are copied first because RemoveStatusEffect edits activeStatusEffects;
			// changing a List while enumerating it throws.
			var types = new List<StatusEffectType>();
			foreach (var sef in activeStatusEffects)
			{
				types.Add(sef.Type);
			}

			foreach (var type in types)
			{
				RemoveStatusEffect(type);
			}
		}
		#endregion

		public void Speak(string speech, bool isNpc, DialogOptions.Originator originator, string phraseType = "")
		{
			if (string.IsNullOrEmpty(speech))
				return;

			// Clear past conversations
			if (speechBubble != null)
			{
				// Only one bubble is shown per combatant at a time.
				speechBubble.Hide();
			}
				
			DialogOptions Config = new DialogOptions();
			Config.extraWorldOffset = new Vector3(0, 1.5f, 0);
			Config.isPlayerChat = !isNpc;
			Config.originator = originator;
			speechBubble = UIGamePanelManager.Instance.SpawnChatBubble(speech, avatar, Config, phraseType);
			speechBubble.panel.depth = 500;
		}

		// Runs an animation on some random combatant just so we can see it in action
		public void DEBUG_ApplyDamage()
		{
			avatar.PlayAnimation("Damage");
		}
	}
}
