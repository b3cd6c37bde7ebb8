/*
 * Status effect that raises the miss chance of the player's spinner: a per-round miss value, 0.12
 * unless the server's "increasedMissChance" float overrides it, is scaled by the rounds left and
 * added to the spinner data before the spinner is shown.
 */
using System;
using static Battle.SpinnerData;
using Sfs2X.Entities.Data;

namespace Battle
{
    /// <summary>
    /// Represents a Confused status!
    /// Adds miss percentage.
    /// </summary>
    public class ConfusedStatusEffect : BaseStatusEffect
    {
        public float MissValue { get; private set; }

        public ConfusedStatusEffect(StatusEffectDefn defn) :
            base(defn)
        {
            MissValue = 0.12f;
        }

        protected override void UpdateState(ISFSObject obj)
        {
            // The base update runs before the null check, so a null object skips only the miss
            // value update.
            base.UpdateState(obj);

            if (obj == null)
            {
                return;
            }

            // Without the key, the previous MissValue is kept, starting at 0.12.
            if (obj.ContainsKey("increasedMissChance"))
            {
                MissValue = obj.GetFloat("increasedMissChance");
            }
        }

        public override SpinnerData OnPreProcessSpinner(SpinnerData data)
        {
            data = base.OnPreProcessSpinner(data);

            if (data == null)
            {
                return null;
            }

            // Add on an artificial 12% chance of missing, per round left.  Max of 70%
            var missChanceToAdd = Math.Min((MissValue * this.RoundsLeft), 0.7f);

            // With MissValue 0.12 and 3 rounds left, 0.36 is added; with 7 rounds left, 0.84 is
            // capped to 0.7.
            data.IncreaseMissChance(missChanceToAdd);

            return data;
        }
    }
}
