/*
 * Base for one state of the battle flow. Each state supplies a coroutine for its work and returns
 * its successor from GetNextState, and both receive the shared BattleLogicContext. By default the
 * flags report ready and false for health scaling, enter/exit display, help signal and no-network
 * ending. The event hooks do nothing unless a state overrides them.
 */
using Item;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Battle
{
	public abstract class BaseBattleLogicState
	{
		#region Public Properties

		public virtual bool IsReady { get { return true; } }

		public virtual bool CanScaleEnemyHealth { get { return false; } }

		public virtual bool CanShowPlayerEnterOrExit { get { return false; } }

		public virtual bool CanShowHelpSignal { get { return false; } }

		public virtual bool EndedWithNoNetwork { get { return false; } }

		#endregion Public Properties

		#region Methods

		[SuppressMessage("ReSharper", "UnusedParameter.Global")]
		public virtual void OnMoveSelected(BattleLogicContext context, BaseMoveDefn move, ItemDefn item, CombatantViewController target)
		{
		}

		[SuppressMessage("ReSharper", "UnusedParameter.Global")]
		public virtual void OnReceivedPcMoveResults(BattleLogicContext context, User user, ISFSObject result)
		{
		}

		public virtual void OnReceivedEndRoundResults()
		{
		}

		[SuppressMessage("ReSharper", "UnusedParameter.Global")]
		public virtual void OnAetherHeal(BattleLogicContext context)
		{
		}

		#endregion Methods

		#region Required Methods

		public abstract IEnumerator UpdateCoroutine(BattleLogicContext context);

		public abstract BaseBattleLogicState GetNextState(BattleLogicContext context);

		#endregion Required Methods
	}
}
