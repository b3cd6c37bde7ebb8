/*
 * Concrete status effects that change one hook of BaseStatusEffect each. Spinner effects call the
 * base first, return null if the base returns null, and otherwise change one spinner setting.
 * State effects read a value from a server-sent ISFSObject in UpdateState. Stunned blocks
 * movement. Several classes add nothing and act only as distinct types.
 */
using System;
using JetBrains.Annotations;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace Battle
{
    public class DizzyStatusEffect : BaseStatusEffect
    {
        public DizzyStatusEffect(StatusEffectDefn defn) : base(defn)
        {
        }

        public override SpinnerData? OnPreProcessSpinner(SpinnerData? data)
        {
            data = base.OnPreProcessSpinner(data);
            if (data == null) return null;
            // Switches the spinner hand to ping-pong motion, so it swings back and forth.
            data.HandMode = SpinnerData.HandModeType.PingPong;
            return data;
        }
    }

    public class DodgeStatusEffect : BaseStatusEffect
    {
        public int DodgeValue { get; private set; }
        public DodgeStatusEffect(StatusEffectDefn defn) : base(defn)
        {
            DodgeValue = 0;
        }
        /// <summary>
        /// A null object returns before the base call, so the base state stays as it was and
        /// DodgeValue keeps its last value (0 at first).
        /// </summary>
        protected override void UpdateState(ISFSObject? obj)
        {
            if (obj == null) return;
            base.UpdateState(obj);
            DodgeValue = obj!.GetInt("value");
        }
    }

    public class FocusStatusEffect : BaseStatusEffect
    {
        public FocusStatusEffect(StatusEffectDefn defn) : base(defn)
        {
        }

        public override SpinnerData? OnPreProcessSpinner(SpinnerData? data)
        {
            data = base.OnPreProcessSpinner(data);
            if (data == null) return null;
            // Speed is cut to 60%: a speed of 10 becomes 6.
            data.Speed *= 0.6f;
            return data;
        }
    }

    public class GenericStatusEffect : BaseStatusEffect
    {
        public GenericStatusEffect(StatusEffectDefn defn) : base(defn)
        {
        }
    }

    public class HasRageStatusEffect : BaseStatusEffect
    {
        public bool HasRage { get; private set; }
        public HasRageStatusEffect(StatusEffectDefn defn) : base(defn)
        {
            HasRage = false;
        }
        protected override void UpdateState(ISFSObject? obj)
        {
            if(obj == null) return;
            base.UpdateState(obj);
            // Any "value" above 0 counts as rage; 0 or a negative value clears it.
            HasRage = obj!.GetInt("value") > 0;
        }
    }

    public class OilyStatusEffect : BaseStatusEffect
    {
        public OilyStatusEffect(StatusEffectDefn defn) : base(defn)
        {
        }

        public override SpinnerData? OnPreProcessSpinner(SpinnerData? data)
        {
            data = base.OnPreProcessSpinner(data);
            if (data == null) return null;
            // Hides the spinner wedges for as long as the effect lasts.
            data.WedgeMode = SpinnerData.WedgeModeType.Hidden;
            return data;
        }
    }

    public class RageStatusEffect : BaseStatusEffect
    {
        public RageStatusEffect(StatusEffectDefn defn) : base(defn)
        {
        }
    }

    public class RejuvenationStatusEffect : BaseStatusEffect
    {
        public RejuvenationStatusEffect(StatusEffectDefn defn) : base(defn)
        {
        }
    }

    public class RevengeEffect : BaseStatusEffect
    {
        public RevengeEffect(StatusEffectDefn defn) : base(defn)
        {
        }
    }

    public class StabilisedStatusEffect : BaseStatusEffect
    {
        public float SpecValue { get; private set; }
        public StabilisedStatusEffect(StatusEffectDefn defn) : base(defn)
        {
            // Default bonus per remaining round, used until the server sends "increaseSpecChance".
            SpecValue = 0.05f;
        }
        protected override void UpdateState(ISFSObject? obj)
        {
            // The base is updated even for a null object, before the null check. Without the key,
            // SpecValue stays as it was.
            base.UpdateState(obj);
            if(obj == null) return;
            if (obj!.ContainsKey("increaseSpecChance"))
            {
                SpecValue = obj!.GetFloat("increaseSpecChance");
            }
        }

        public override SpinnerData? OnPreProcessSpinner(SpinnerData? data)
        {
            data = base.OnPreProcessSpinner(data);
            if (data == null) return null;
            // The bonus grows with the rounds left and is capped at 0.20: 0.05 × 3 rounds gives
            // 0.15, while 0.05 × 5 gives 0.25, which is capped to 0.20.
            float amount = Math.Min(SpecValue * RoundsLeft, 0.20f);
            data.IncreaseSpecialChance(amount);
            return data;
        }
    }

    public class StunnedStatusEffect : BaseStatusEffect
    {
        public StunnedStatusEffect(StatusEffectDefn defn) : base(defn)
        {
        }

        /// <summary>
        /// Always false while this effect exists, so the combatant cannot move.
        /// </summary>
        public override bool CanCombatantMove()
        {
            return false;
        }
    }

    public class UnleashEffect : BaseStatusEffect
    {
        public UnleashEffect(StatusEffectDefn defn) : base(defn)
        {
        }
    }
}
