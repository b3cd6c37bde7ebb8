/*
 * Keeps the client's copy of the current battle round: its id, mob spinner multiplier, win state,
 * end time and window. Update applies a partial SFSObject and changes only the fields whose keys
 * are present, so successive updates build up the state.
 */
using System;
using Sfs2X.Entities.Data;

namespace Battle
{
    // Container for round-based battle state.
    public class RoundState
    {
        // Possible round winning states.
        public enum WinStateType
        {
            Pending = 0,
            HasWon = 1,
            HasLost = 2,
        }

        public int CurrentRoundId;
        public float MobSpinnerMultiplier;
        public WinStateType WinState;
        public DateTime RoundEndTime;
        public int RoundWindow;

        public RoundState()
        {
            // MobSpinnerMultiplier is not set here, so it stays 0 until a mobSpinner key arrives.
            CurrentRoundId = 0; // Default to no round id.
            WinState = WinStateType.Pending;
            // new DateTime() is DateTime.MinValue, which holds until a roundEndTime key arrives.
            RoundEndTime = new DateTime();
            RoundWindow = 0;
        }
        public void Update(ISFSObject obj)
        {
            if (obj == null) return;

            if (obj.ContainsKey("roundId"))
            {
                int curRound = obj.GetInt("roundId");

                // A zero or negative round id is stored as 0, the value meaning no round.
                CurrentRoundId = (curRound > 0) ? curRound : 0; // Round IDs should start at 1.
            }

            if (obj.ContainsKey("mobSpinner"))
            {
                MobSpinnerMultiplier = obj.GetFloat("mobSpinner");
            }

            if (obj.ContainsKey("winState"))
            {
                // The integer is cast without a range check, so a value other than 0, 1 or 2 gives
                // an unnamed WinStateType.
                WinState = (WinStateType)obj.GetInt("winState");
            }

            if (obj.ContainsKey("roundEndTime"))
            {
                RoundEndTime = Utils.ParseServerTime(obj.GetUtfString("roundEndTime"), false);
            }

            if (obj.ContainsKey("roundWindow"))
            {
                RoundWindow = obj.GetInt("roundWindow");
            }
        }
    }
}
