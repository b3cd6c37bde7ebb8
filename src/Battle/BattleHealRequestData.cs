/*
 * Immutable payload for a heal request: the target combatant, the aether spent and the resulting
 * health, packed by ToSFSObject under "tarId", "aether" and "hp".
 */
using Sfs2X.Entities.Data;

namespace Battle
{
	public class BattleHealRequestData
	{
		private readonly int targetCombatantId;
		private readonly int consumedAether;
		private readonly int newCurrentHealth;

		public BattleHealRequestData(int targetCombatantId, int consumedAether, int newCurrentHealth)
		{
			this.targetCombatantId = targetCombatantId;
			this.consumedAether = consumedAether;
			this.newCurrentHealth = newCurrentHealth;
		}

		public ISFSObject ToSFSObject()
		{
			var obj = new SFSObject();
			obj.PutInt("tarId", targetCombatantId);
			obj.PutInt("aether", consumedAether);
			obj.PutInt("hp", newCurrentHealth);

			return obj;
		}
	}
}
