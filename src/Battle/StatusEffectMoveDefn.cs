/*
 * A move definition of type "sef" that adds nothing to BaseMoveDefn beyond reporting that type
 * string.
 */
using System;

namespace Battle
{


    /// <summary>
    /// 
    /// Description of a "sef"fect type move.
    /// 
    /// </summary>
    public class StatusEffectMoveDefn : BaseMoveDefn
    {
        public const string Type = "sef";

        public const string EndOfRoundActionType = "eor";

        public StatusEffectMoveDefn()
            : base()
        {
        }

        public override string TypeAsString()
        {
            return Type;
        }
    }
}
