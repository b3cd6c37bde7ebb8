/*
 * Compares the current room's fog level with requiredFogLevel and, when the comparison holds,
 * switches the nearest Prop to stateName; otherwise the prop is left as it is. greaterThan chooses
 * the test. For example, with required 0.5, greaterThan true and fog 0.7, the state changes, while
 * 0.4 leaves it.
 */
namespace InteractionSystem.Actions
{
    using System;
    using UnityEngine;

    public class ActionCheckFogLevels : Action
    {
        public float requiredFogLevel;
        public float actualFogLevel;
        public string stateName;
        public bool greaterThan = true;

        public Prop prop
        {
            get
            {
                Prop prop = base.gameObject.GetComponent<Prop>();
                if (!prop)
                    prop = NGUITools.FindInParents<Prop>(base.transform);

                return prop;
            }
        }

        protected override void DoActionImpl(InteractionContext context)
        {
            RoomFogController rfc = ExplorableRoomLogic.instance.fogController;
            // Stored so the reading is visible on the component after the action runs.
            this.actualFogLevel = rfc.fogLevel;

            Debug.LogError("Fog:  " + rfc.fogLevel + " / " + requiredFogLevel);

            // greaterThan true changes state only above the threshold; false changes it at or
            // below it, so a fog level equal to the threshold triggers only the false case.
            if ((!greaterThan && rfc.fogLevel <= requiredFogLevel) || (greaterThan && rfc.fogLevel > requiredFogLevel))
            {
                Debug.LogError(rfc.fogLevel + " / " + requiredFogLevel + " not at right fog level, changing state   " + base.gameObject.name);
                prop.ChangeState(stateName);
            } else
            {
                Debug.LogError("Good enough fog level - carrying on " + base.gameObject.name);
            }
        }
    }
}
