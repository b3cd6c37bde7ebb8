using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Battle
{
    /// <summary>
    /// Describes the status of a human-controlled combatant during a battle. Inherits basic CombatantState properties
    /// from BaseCombatantState. Also includes details like what avatar the character is rendering, what weapon are they holding,
    /// queued actions for their next round, etc.
    /// </summary>
    public sealed class PlayableCombatantState : BaseCombatantState
    {
        public readonly string AvatarXml;
        public readonly int CurrentLevel;

        /// <summary>
        /// Create a new CombatantState for a human participant based on a user instance.
        /// </summary>
        /// <param name="u">The user instance that corresponds to this combatant.</param>
        public PlayableCombatantState(User u, ISFSObject obj)
        {
            if (u != null)
            {
                int combatantId;
                TryGetCombatantId(u, out combatantId);
                CombatantId = combatantId;
                Name = UIPlayerInfoPanel.GetDisplayableCharacterName(u);

                UserVariable avatarVariable;
                if( BattleLogicContext.TryGetUserVariable("avatar", u, out avatarVariable))
                {
                    // AvatarXml stays null without an "avatar" variable, and CurrentLevel stays 0
                    // without a "level" variable.
                    AvatarXml = avatarVariable.GetStringValue();
                }

                UserVariable levelVariable;
                if(BattleLogicContext.TryGetUserVariable("level", u, out levelVariable))
                {
                    CurrentLevel = levelVariable.GetIntValue();
                }
            }

            Update(obj, UpdateType.All);
        }

        /// <summary>
        /// Builds a state from avatar XML alone with a fixed id and name. Update is never called,
        /// so health and weapon keep their defaults.
        /// </summary>
        public PlayableCombatantState(string avatarXml)
        {
            CombatantId = 9000;
            Name = "Ali";
            AvatarXml = avatarXml;
        }

        public string CurrentWeaponKey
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

            // HP affects the view (priority level: high), update it now.
            if (updateType == UpdateType.All || updateType == UpdateType.HealthOnly)
            {
                // Max health is read first because a missing current HP defaults to the new max:
                // an object holding only a max HP of 120 gives 120/120.
                int oldMaxHealth = MaxHealth;
                // A missing max HP falls back to 100.
                MaxHealth = obj.ContainsKey(MaxHpKey) ? obj.GetInt(MaxHpKey) : 100;

                int oldHP = CurrentHealth;
                CurrentHealth = obj.ContainsKey(CurHpKey) ? obj.GetInt(CurHpKey) : MaxHealth;

                // if HP changed, indicates that state update should be treated as a major change
                if (oldHP != CurrentHealth)
                {
                    isChanged = true;
                }

                // if max HP changed, indicates that state update should be treated as a major change
                if (oldMaxHealth != MaxHealth)
                {
                    isChanged = true;
                }
            }

            // Weapon affects the view (priority level: high), update it now.
            if (updateType == UpdateType.All)
            {
                var old = CurrentWeaponKey;
                // A missing "curWpn" clears the weapon to null rather than keeping the old one.
                CurrentWeaponKey = obj.ContainsKey("curWpn") ? obj.GetUtfString("curWpn") : null;

                // if weapon changed, indicates that state update should be treated as a major change
                if (old != CurrentWeaponKey)
                {
                    isChanged = true;
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Returns false when the "combatantId" variable is absent or holds -1.
        /// </summary>
        public static bool TryGetCombatantId(User u, out int id)
        {
            id = -1;
            UserVariable combatantId;
            if (!BattleLogicContext.TryGetUserVariable("combatantId", u, out combatantId))
            {
                return false;
            }

            id = combatantId.GetIntValue();
            return id != -1;
        }

        public static bool TryGetCombatantId(ISFSObject obj, out int id)
        {
            id = -1;
            if (obj != null)
            {
                // A missing key yields -1 and a false result.
                id = obj.ContainsKey(CombatantIdKey) ? obj.GetInt(CombatantIdKey) : -1;
            }

            return id != -1;
        }
    }
}
