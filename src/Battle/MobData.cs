/*
 * Holds the keys that identify a mob in battle. After a result, UpdateProp sets a scene prop to
 * its win or lose state through PropManager. Nothing changes unless PropPath is set and the state
 * string for that outcome is non-empty.
 */
using InteractionSystem.Manager;

namespace Battle
{
    public struct MobData
    {
        private const string LastBattleMobPrefKey = "LAST_BATTLE_MOB_KEY";
        private const string LastBattleResultPrefKey = "LAST_BATTLE_RESULT";

        public readonly string Name;
        public readonly string Key;
        public readonly string TypeKey;
        public readonly string RoomKey;
        /// <summary>
        /// These three prop fields are read only by UpdateProp and ToString.
        /// </summary>
        private readonly string PropPath;
        private readonly string PropStateOnWin;
        private readonly string PropStateOnLose;

        public MobData(string name, string key, string typeKey, string roomKey, string propPath, string propStateOnWin, string propStateOnLose)
        {
            Name = name;
            Key = key;
            TypeKey = typeKey;
            RoomKey = roomKey;
            PropPath = propPath;
            PropStateOnWin = propStateOnWin;
            PropStateOnLose = propStateOnLose;
        }

        /// <summary>
        /// There is no fallback between outcomes: with won true and PropStateOnWin empty, the prop
        /// stays as it is even if PropStateOnLose is set.
        /// </summary>
        public void UpdateProp(bool won)
        {
            if (string.IsNullOrEmpty(PropPath))
            {
                return;
            }

            if (won)
            {
                if (!string.IsNullOrEmpty(PropStateOnWin))
                {
                    PropManager.Instance.UpdateProp(PropPath, PropStateOnWin);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(PropStateOnLose))
                {
                    PropManager.Instance.UpdateProp(PropPath, PropStateOnLose);
                }
            }
        }

        /// <summary>
        /// Includes the private prop fields, so the log line shows which prop and states a mob
        /// would apply.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name={0}, Key={1}, TypeKey={2}, RoomKey={3}, PropPath={4}, PropStateOnWin={5}, PropStateOnLose={6}",
                Name, Key, TypeKey, RoomKey, PropPath, PropStateOnWin, PropStateOnLose);
        }
    }
}
