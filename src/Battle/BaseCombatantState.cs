using System;
using System.Collections.Generic;
using System.Text;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace Battle
{
	/// <summary>Describes the visual state of a combatant as reported by the server</summary>
	public abstract class BaseCombatantState
	{
		public enum UpdateType { All, HealthOnly, }

		/// <summary>
		/// Matches the -1 that CreateCombatant uses for a null state.
		/// </summary>
		public const int InvalidId = -1;

		#region ISFSObject protocol keys

		protected const string CombatantIdKey = "id";
		protected const string CurHpKey = "curHp";
		protected const string MaxHpKey = "maxHp";

		#endregion

		/// <summary>
		/// Keyed by move id, so a repeated id overwrites the earlier record.
		/// </summary>
		private Dictionary<MoveRecordId, MoveRecord> moveHistory;

		private List<BaseStatusEffect> activeStatusEffects;
		private List<BaseStatusEffect> expiredStatusEffects;

		protected BaseCombatantState()
		{
			this.CombatantId = InvalidId;
			this.Name = "???";
			this.moveHistory = new Dictionary<MoveRecordId, MoveRecord>();
			
			this.activeStatusEffects = new List<BaseStatusEffect>();
			this.expiredStatusEffects = new List<BaseStatusEffect>();
		}

		// Public key
		public int CombatantId { get; protected set; }

		// In game name
		public string Name { get; protected set; }

		public int CurrentHealth { get; protected set; }
		public int MaxHealth { get; protected set; }
		
		// Array of current status effects
		public IEnumerable<BaseStatusEffect> ActiveStatusEffects {	get { return this.activeStatusEffects; } }
		public IEnumerable<BaseStatusEffect> ExpiredStatusEffects {	get { return this.expiredStatusEffects; } }

		// When the battle first starts, the combatant is basically a dummy (has ID of InvalidId) until the first sync
		public bool IsValid
		{
			get { return CombatantId != InvalidId; }
		}

		// Update the state from a set of raw data
		public virtual bool Update(ISFSObject obj, UpdateType updateType)
		{
			if (obj == null)
				return false;

			bool gotNewMove = false;

			// A HealthOnly update changes no moves or effects here.
			if (updateType == UpdateType.All)
			{ 
				// Load raw move data
				if (obj.ContainsKey("move"))
				{
					MoveRecordId moveId;
					ISFSObject moveObj = obj.GetSFSObject("move");
					if (MoveRecord.TryGetId(moveObj, out moveId))
					{
						// A move is stored only when its id can be read.
						moveHistory[moveId] = MoveRecord.FromSFSObject(moveObj);
						gotNewMove = true;
					}
				}
			}
			
			if (updateType == UpdateType.All)
			{
				// Effects coming into play
				ISFSArray actsefs = obj.GetSFSArray( "actSefs" );
				
				// Dump any old SEFs (the server will send unexpired ones back)
				this.activeStatusEffects.Clear();
				// Every All update therefore returns true, with or without a move.
				gotNewMove = true;
				
				if ( actsefs != null && actsefs.Count > 0 )
				{
					for( int i = 0; i < actsefs.Count; i++ )
					{
						BaseStatusEffect sef = BaseStatusEffect.FromSFSObject(actsefs.GetSFSObject(i));
						
						// Entries that fail to parse are skipped rather than failing the whole
						// update.
						if ( sef == null ) continue;
						
						this.activeStatusEffects.Add(sef);
					}
				}

				// Effects ending
				this.expiredStatusEffects.Clear();

				// Effects expiring
				actsefs = obj.GetSFSArray( "expSefs" );
				// Replaced on every All update; a missing array leaves the list empty.
				if ( actsefs != null && actsefs.Count > 0 )
				{
					for( int i = 0; i < actsefs.Count; i++ )
					{
						BaseStatusEffect sef = BaseStatusEffect.FromSFSObject(actsefs.GetSFSObject(i));
						
						if ( sef == null ) continue;
						
						this.expiredStatusEffects.Add(sef);
					}
				}
			}

			return gotNewMove;
		}

		public MoveRecord GetMove(int roundId)
		{
			// Dictionary order is unspecified, so if several ids share a round, any one of them
			// may be returned.
			foreach (var kv in moveHistory)
			{
				var key = kv.Key;
				if (key.RoundId == roundId)
					return kv.Value;
			}

			return null;
		}

		public void TraceStatusEffects()
		{
			var sb = new StringBuilder();
			sb.AppendLine();
			
			sb.AppendLine("Active:");
			foreach (var sef in activeStatusEffects)
			{
				sb.AppendFormat("\t{0}:{1}\n", sef.Type, sef.RoundsLeft);
			}
			
			sb.AppendLine("Expired:");
			foreach (var sef in expiredStatusEffects)
			{
				sb.AppendFormat("\t{0}:{1}\n", sef.Type, sef.RoundsLeft);
			}
		
			Debug.Log("[Combatant] Status effect trace: " + sb);
		}
		
	}
}
