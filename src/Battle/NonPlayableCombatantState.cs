/*
 * Builds and refreshes the battle state of a non-player combatant from server objects. The
 * constructor reads the id, name, npc key, ally flag, behaviour XML and per-round speech lines,
 * then calls Update with UpdateType.All to fill health and the charge, armour, dodge and rage
 * stats. Update runs the base update first, then overwrites each value from its key or a default
 * when the key is missing. It returns true if anything differs from before. GetSpeech returns the
 * line stored for a round, or null.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Xml;

namespace Battle
{
    /// <summary>
    /// Describes the status of an npc combatant during a battle. Inherits basic CombatantState properties
    /// from BaseCombatantState.  
    /// </summary>
    public sealed class NonPlayableCombatantState : BaseCombatantState
    {
        private const string IsAllyKey = "isAlly";

        /// <summary>
        /// Keyed by zero-based round: the node's "turn" value minus one.
        /// </summary>
        private Dictionary<int, string> speech = new Dictionary<int, string>();

        public readonly string NpcKey;
        public readonly bool IsAlly;
        public readonly NpcBehaviourDefn Behaviour;

        /// <summary>
        /// With a null object, every field keeps its default and only Update runs, which returns
        /// right after the base update.
        /// </summary>
        public NonPlayableCombatantState(ISFSObject obj)
        {
            if (obj != null)
            {
                int combatantId;
                TryGetCombatantId(obj, out combatantId);
                // A missing "isAlly" key counts as not an ally.
                bool isAlly = obj.ContainsKey(IsAllyKey) && obj.GetBool(IsAllyKey);

                CombatantId = combatantId;
                // When "name" is absent, an ally gets an empty name and any other combatant gets
                // "Automaton".
                Name = obj.ContainsKey("name") ? obj.GetUtfString("name") : (isAlly ? string.Empty : "Automaton");
                NpcKey = obj.GetUtfString("npcKey");
                IsAlly = isAlly;
                // A behaviour that fails to parse is logged with NpcKey and rethrown, so
                // construction fails rather than leaving Behaviour null.
                try
                {
                    Behaviour = BaseBehaviourDefn.FromXml<NpcBehaviourDefn>(XMLNodeHandler.convert(obj.GetUtfString("behaviour")));
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("[NonPlayableCombatantState] Failed to parse battle behaviour for npc " + NpcKey + ", has it been setup correctly in Articy?");
                    throw ex;
                }
                // get things per round speech and put it in dictionary
                if (obj.ContainsKey("speech"))
                {
                    ISFSArray speechArrayFromServer = obj.GetSFSArray("speech");

                    for (int i = 0; i < speechArrayFromServer.Size(); i++)
                    {
                        XMLNode node = XMLNodeHandler.convert(speechArrayFromServer.GetUtfString(i));
                        
                        // Entries that do not convert to a node are skipped.
                        if (node == null)
                        {
                            continue;
                        }
                        // A "turn" of 1 stores the line under round 0. A missing "turn" stores it
                        // under -1. A later node with the same turn overwrites the earlier line.
                        int round = node.GetInteger("turn", 0) - 1;
                        speech[round] = node.Text;
                    }
                }
            }

            // Runs even when obj is null, so the base update always runs.
            Update(obj, UpdateType.All);
        }

        public int CurrentCharge
        {
            get;
            private set;
        }

        public int TotalCharge
        {
            get;
            private set;
        }

        public int Armour
        {
            get;
            private set;
        }

        public int Dodge
        {
            get;
            private set;
        }

        public bool HasRage
        {
            get;
            private set;
        }

        public override bool Update(ISFSObject obj, UpdateType updateType)
        {
            bool isChanged = base.Update(obj, updateType);

            if (obj == null)
            {
                return isChanged;
            }

            if (updateType == UpdateType.All || updateType == UpdateType.HealthOnly)
            {
                int old = CurrentHealth;
                // When the keys are missing, current and max health both default to 25,
                // independently of each other.
                CurrentHealth = obj.ContainsKey(CurHpKey) ? obj.GetInt(CurHpKey) : 25;
                if (old != CurrentHealth)
                {
                    isChanged = true;
                }

                old = MaxHealth;
                MaxHealth = obj.ContainsKey(MaxHpKey) ? obj.GetInt(MaxHpKey) : 25;
                if (old != MaxHealth)
                {
                    isChanged = true;
                }
            }

            // UpdateType.HealthOnly leaves these stats untouched. Missing keys give charge 0,
            // total charge 0, armour -1, dodge -1 and no rage.
            if (updateType == UpdateType.All)
            {
                // Get Current Charge
                var oldCharge = CurrentCharge;
                CurrentCharge = obj.ContainsKey("curCha") ? obj.GetInt("curCha") : 0;
                // Get Total Charge
                var oldTotalCharge = TotalCharge;
                TotalCharge = obj.ContainsKey("totCha") ? obj.GetInt("totCha") : 0;
                // Get Armour
                var oldArmour = Armour;
                Armour = obj.ContainsKey("armour") ? obj.GetInt("armour") : -1;
                // Get Dodge
                var oldDodge = Dodge;
                Dodge = obj.ContainsKey("dodge") ? obj.GetInt("dodge") : -1;
                // Get Has Rage
                var oldHasRage = HasRage;
                HasRage = obj.ContainsKey("hasRage") ? obj.GetBool("hasRage") : false;

                // if any stat is different, then signal that this state update should be treated as major change
                if (oldCharge != CurrentCharge || oldTotalCharge != TotalCharge || oldArmour != Armour || oldDodge != Dodge || oldHasRage != HasRage)
                {
                    isChanged = true;
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Expects the same zero-based round used as the dictionary key.
        /// </summary>
        public string GetSpeech(int roundId)
        {
            if(!speech.ContainsKey(roundId))
            {
                return null;
            }
            return speech[roundId];
        }

        /// <summary>
        /// Returns true only when the id read is not -1. A null object gives -1 and false.
        /// </summary>
        public static bool TryGetCombatantId(ISFSObject obj, out int id)
        {
            id = -1;
            if (obj != null)
            {
                id = obj.GetInt(CombatantIdKey);
            }

            return id != -1;
        }

        /// <summary>
        /// When this returns false, isAlly is left at true.
        /// </summary>
        public static bool TryGetIsAlly(ISFSObject obj, out bool isAlly)
        {
            isAlly = true;
            if (obj == null || !obj.ContainsKey(IsAllyKey))
            {
                return false;
            }

            isAlly = obj.GetBool(IsAllyKey);
            return true;
        }
    }
}
