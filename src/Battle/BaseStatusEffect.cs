/*
 * A combatant's status effect, built from server data. FromSFSObject parses the XML definition
 * string under "def" and picks a subclass by effect type in Create, with GenericStatusEffect for
 * any type that has no case. It then records the source combatant and calls UpdateState to load
 * the rounds left and any end-of-turn move record. Subclasses can override the spinner, movement
 * and description hooks; the base versions change nothing.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// Base StatusEffect
	/// </summary>
	public abstract class BaseStatusEffect
	{
		private readonly StatusEffectDefn defn;
		/// <summary>
		/// End-of-turn move records keyed by their id; UpdateState adds or replaces entries and
		/// GetMove looks them up by round.
		/// </summary>
		private Dictionary<MoveRecordId, MoveRecord> endOfTurnMoveHistory;

		protected BaseStatusEffect(StatusEffectDefn defn)
		{
			this.defn = defn;
			this.SourceCombatantId = -1;
			this.endOfTurnMoveHistory = new Dictionary<MoveRecordId, MoveRecord>();
			// -1 means no round count, which IsPermanent reads as permanent and GetDescription
			// leaves out of its text.
			this.RoundsLeft = -1;
		}

		#region Public Properties

		private int SourceCombatantId { get; set; }
		public StatusEffectType Type { get { return defn == null ? StatusEffectType.None : defn.Type; } }
		public int RoundsLeft { get; private set; }
		private bool IsPermanent { get { return this.RoundsLeft == -1; } }

		#endregion Public Properties

		#region Methods

		public enum MoveType
		{
			EndOfTurn,
		}

		public MoveRecord GetMove(MoveType moveType, int roundId)
		{
			switch (moveType)
			{
				case MoveType.EndOfTurn:
					// Linear scan by round id; if several records share a round, whichever the
					// dictionary enumerates first is returned.
					foreach (var kvp in endOfTurnMoveHistory)
					{
						var record = kvp.Key;
						if (record.RoundId == roundId) return kvp.Value;
					}
					break;
			}
			return null;
		}

		public virtual SpinnerData OnPreProcessSpinner(SpinnerData data)
		{
			return data;
		}

		public virtual bool CanCombatantMove()
		{
			return true;
		}

		public virtual string GetDescription()
		{
			var details = string.Empty;
			// Needs a non-null defn; types without a case get an empty details line.
			switch (defn.Type)
			{
				case StatusEffectType.Burning:
					details = "Takes damage each turn.";
					break;

				case StatusEffectType.Leaking:
					details = "Deals less damage.";
					break;

				case StatusEffectType.DefensiveBubble:
					details = "Reduces incoming damage.";
					break;

				case StatusEffectType.Dizzy:
					details = "Makes spinner unstable.";
					break;

				case StatusEffectType.Confused:
					details = "Increases miss chance.";
					break;

				case StatusEffectType.Oily:
					details = "Blinds and makes you more flamable.";
					break;

				case StatusEffectType.Wetness:
					details = "Reduces fire damage and prevents burning.";
					break;

				case StatusEffectType.Empowered:
					details = "Deals more damage.";
					break;

				case StatusEffectType.Rage:
					details = "Deals increased damage for each stack of Rage.";
					break;

				case StatusEffectType.Stabilised:
					details = "Increases special chance.";
					break;

				case StatusEffectType.Focus:
					details = "Slows down the spinner.";
					break;

				case StatusEffectType.Shocked:
					details = "Increases lightning damage.";
					break;
				case StatusEffectType.Revenge:
					details = "Will absorb damage dealt and deal it back.";
					break;
				case StatusEffectType.Unleash:
					details = "Exacting revenge!";
					break;
			}

			// Example: RoundsLeft 3 gives the details plus "3 rounds remaining.", 1 gives the
			// singular form, and -1 gives the details alone. A value of 0 takes this first branch
			// and prints "0 rounds remaining."
			if (RoundsLeft > -1 && RoundsLeft != 1)
			{
				return string.Format("{0}\n\n{1} rounds remaining.", details, RoundsLeft);
			}
			else if (RoundsLeft == 1)
			{
				return string.Format("{0}\n\n{1} round remaining.", details, RoundsLeft);
			}

			return string.Format("{0}", details);
		}

		#endregion Methods

		#region Static Methods

		public static BaseStatusEffect FromSFSObject(ISFSObject obj)
		{
			if (obj == null) return null;

			var defnNode = Xml.XMLNodeHandler.convert(obj.GetUtfString("def"));
			var defn = StatusEffectDefn.FromXml(defnNode);
			if (defn == null) return null;

			var sef = BaseStatusEffect.Create(defn);
			if (sef == null) return null;

			// A missing "src" keeps -1, the same value the constructor sets.
			sef.SourceCombatantId = obj.ContainsKey("src") ? obj.GetInt("src") : -1;

			sef.UpdateState(obj);

			return sef;
		}

		protected virtual void UpdateState(ISFSObject obj)
		{
			if (obj == null) return;

			// A missing "left" key yields 0 here, not the -1 the constructor uses for permanent,
			// so the description then shows "0 rounds remaining."
			RoundsLeft = obj.ContainsKey("left") ? obj.GetInt("left") : 0;
			Debug.Log("Status [" + defn.Name + "] Roundsleft [" + RoundsLeft + "]");
			var moveObj = obj.GetSFSObject("eorMove");
			MoveRecordId recordId;
			// Only a move object with a readable id is stored; a later update with the same id
			// overwrites the earlier record.
			if (MoveRecord.TryGetId(moveObj, out recordId))
			{
				var record = MoveRecord.FromSFSObject(moveObj);
				this.endOfTurnMoveHistory[recordId] = record;
			}
		}

		private static BaseStatusEffect Create(StatusEffectDefn defn)
		{
			if (defn == null) return null;

			switch (defn.Type)
			{
				case StatusEffectType.Armour:
					return new ArmourStatusEffect(defn);
				case StatusEffectType.Dodge:
					return new DodgeStatusEffect(defn);
				case StatusEffectType.HasRage:
					return new HasRageStatusEffect(defn);
				case StatusEffectType.Rage:
					return new RageStatusEffect(defn);
				case StatusEffectType.Dizzy:
					return new DizzyStatusEffect(defn);
				case StatusEffectType.Stunned:
					return new StunnedStatusEffect(defn);
				case StatusEffectType.Oily:
					return new OilyStatusEffect(defn);
				case StatusEffectType.Confused:
					return new ConfusedStatusEffect(defn);
				case StatusEffectType.Stabilised:
					return new StabilisedStatusEffect(defn);
				case StatusEffectType.Focus:
					return new FocusStatusEffect(defn);
				case StatusEffectType.Revenge:
					return new RevengeEffect(defn);
                case StatusEffectType.Unleash:
                    return new UnleashEffect(defn);
				case StatusEffectType.Rejuvenation:
					return new RejuvenationStatusEffect(defn);
				default:
					return new GenericStatusEffect(defn);
			}
		}

		public static bool TryGetType(ISFSObject obj, out StatusEffectType type)
		{
			// The out value defaults to Burning, so callers must check the return value rather
			// than the type.
			type = StatusEffectType.Burning;
			if (obj == null) return false;
			if (!obj.ContainsKey("key")) return false;

			type = StringUtil.ParseEnum<StatusEffectType>(obj.GetUtfString("key"));

			return true;
		}

		#endregion Static Methods
	}
}
