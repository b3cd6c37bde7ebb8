/*
 * Status effect that holds an armour value, zero until UpdateState receives a non-null server
 * object and copies its "value" int into ArmourValue.
 */
using Sfs2X.Entities.Data;

namespace Battle
{
    /// <summary>
    /// Represents a Armour status!
    /// Adds Armour percentage.
    /// </summary>
    public class ArmourStatusEffect : BaseStatusEffect
    {
        public int ArmourValue { get; private set; }

        public ArmourStatusEffect(StatusEffectDefn defn) :
            base(defn)
        {
            ArmourValue = 0;
        }

        protected override void UpdateState(ISFSObject obj)
        {
            // A null object returns before the base update, so the base state is left untouched as
            // well.
            if (obj == null)
            {
                return;
            }

            base.UpdateState(obj);
            ArmourValue = obj.GetInt("value");
        }
    }

}
